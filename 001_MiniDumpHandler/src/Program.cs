using System;
using System.Windows.Forms;

namespace MiniDumpHandler
{
	static class Program
	{
		/// <summary>
		/// MiniDumpHandler.exe dump_file log_file version version_name
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			// All four arguments must be present; fewer throw IndexOutOfRangeException before any
			// form is shown.
			ConnectionErrorForm objForm = new ConnectionErrorForm(args[0], args[1], args[2], args[3]);
			// The error form is run only when sending reports false.
			if ( DumpDelivery.SendByEmail(objForm, args[0], args[1], args[2], args[3], DumpDelivery.LoadProxyDetails()) == false )
				Application.Run(objForm);
		}
	}
}

// Stand-ins for what is not rebuilt here: TinyXML's parse of a mapping's node (Parse) and the WFS
// filter evaluation against the schemas (ParseFilter).
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Stand-in for the mapping's parse of a TinyXML node, whose node model is not rebuilt here:
    /// accepts a present node and refuses null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Parse(Base_Mapping* self, TD.TiXmlNode* node)
    {
        return node != null;
    }

    /// <summary>
    /// Stand-in for the WFS filter evaluation against the schemas: an empty filter selects no
    /// elements and succeeds; any other filter is refused with a message in error.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ParseFilter(Schemas* schemas, Text* filter, Text* error, Connection* connection, std.bu* elements, Requests.WFS.WFS_Feature_Request* cur_request, Pipes.Connected_Pipe* pipe)
    {
        if (*(int*)((nint)filter + 4) == 0)
            return true;
        SetText(error, "Filters are not evaluated by this server");
        return false;
    }
}

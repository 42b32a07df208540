using System;
using System.IO;

/// <summary>
/// Runs a few of Module1's operations on its own input and prints what came back.
/// </summary>
internal static unsafe class Program
{
    /// <summary>A Text in the low heap, as the server makes them.</summary>
    private static Text* NewText(string value)
    {
        Text* text = Module1.Initialize((Text*)Module1.@new(12u));
        Module1.SetText(text, value);
        return text;
    }

    private static string Read(Text* text) => new string((char*)*(int*)text, 0, *(int*)((nint)text + 4));

    private static void Main()
    {
        // A list of texts grown past its capacity, then one of its own entries appended.
        std.gj* list = (std.gj*)Module1.@new(12u);
        *(int*)list = *(int*)((nint)list + 4) = *(int*)((nint)list + 8) = 0;
        foreach (string word in new[] { "alpha", "beta", "gamma", "delta" })
            Module1.PushBack(list, NewText(word));
        Module1.PushBack(list, (Text*)*(int*)list);
        int count = (*(int*)((nint)list + 4) - *(int*)list) / 12;
        Console.Write("list of " + count + " texts (room for " + (*(int*)((nint)list + 8) - *(int*)list) / 12 + "):");
        for (int i = 0; i < count; i++)
            Console.Write(" " + Read((Text*)(*(int*)list + i * 12)));
        Console.WriteLine();
        Module1.Destroy(list);

        // A connection's property set with one key set twice.
        Property_Set* properties = Module1.Initialize((Property_Set*)Module1.@new(8u));
        Module1.SetProperty(properties, NewText("server"), NewText("first.example"));
        Module1.SetProperty(properties, NewText("port"), NewText("8080"));
        Module1.SetProperty(properties, NewText("server"), NewText("second.example"));
        Console.WriteLine("property set of " + *(int*)((nint)properties + 4) + " keys: server = "
            + Read(Module1.FindOrInsert((std.fb*)properties, NewText("server"))) + ", port = " + Read(Module1.FindOrInsert((std.fb*)properties, NewText("port"))));

        // A log line and a log file.
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, new[] { "first line of the file", "second line of the file" });
        fixed (char* line = "a line of the message log")
            Module1.message_log_add_line(line);
        fixed (char* name = file)
            Module1.error_log_add_file(name, 4);
        File.Delete(file);

        // A request's type, and the server's new response for a model.
        Console.WriteLine("request type: " + Module1.GetRequestType((Requests.Capabilities_Request*)Module1.@new(4u)));
        Responses.Response* response = Module1.SetModel(Module1.GetServer(), NewText("design.model"));
        Console.WriteLine("new response at 0x" + ((nint)response).ToString("x") + " for model " + Read((Text*)Module1.current_project));
    }
}

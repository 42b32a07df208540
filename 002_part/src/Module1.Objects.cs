using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static unsafe Project* _current_project;
    private static unsafe FDOServer* _server;

    private static unsafe void Clear(void* block, uint size)
    {
        for (uint i = 0u; i < size; i++)
            ((byte*)block)[i] = 0;
    }

    /// <summary>
    /// The project the server works on, created once: its model name is a Text at 0, an int at 12.
    /// </summary>
    internal static unsafe Project* current_project
    {
        get
        {
            if (_current_project == null)
            {
                Project* project = (Project*)@new(16u);
                Clear(project, 16u);
                _current_project = project;
            }
            return _current_project;
        }
    }

    /// <summary>
    /// The server, created once, with its Request_Queue at 96 pointed back to it.
    /// </summary>
    internal static unsafe FDOServer* server
    {
        get
        {
            if (_server == null)
            {
                FDOServer* server = (FDOServer*)@new(152u);
                Clear(server, 152u);
                SetServer((Request_Queue*)((nint)server + 96), server);
                _server = server;
            }
            return _server;
        }
    }

    // A Text is 12 bytes: a UTF-16 buffer from @new at 0 (0 when empty), the length at 4 and the
    // capacity at 8.

    internal static unsafe Text* Initialize(Text* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe Text* Initialize(Text* self, Text* source)
    {
        return Assign(Initialize(self), source);
    }

    /// <summary>
    /// Assigns a copy of source; assigning a Text to itself leaves it as it is.
    /// </summary>
    internal static unsafe Text* Assign(Text* self, Text* source)
    {
        if (self == source)
            return self;
        int length = *(int*)((nint)source + 4);
        char* buffer = null;
        if (length != 0)
        {
            buffer = (char*)@new((uint)(length + 1) * 2u);
            if (buffer == null)
                ThrowBadAlloc();
            memmove(buffer, (void*)*(int*)source, (uint)length * 2u);
            buffer[length] = '\0';
        }
        Destroy(self);
        *(int*)self = (int)buffer;
        *(int*)((nint)self + 4) = length;
        *(int*)((nint)self + 8) = length;
        return self;
    }

    internal static unsafe void Destroy(Text* self)
    {
        delete((void*)*(int*)self);
        Initialize(self);
    }

    /// <summary>
    /// 1 when left sorts before right, comparing the characters' codes, else 0.
    /// </summary>
    internal static unsafe int Less(Text* left, Text* right)
    {
        int leftLength = *(int*)((nint)left + 4);
        int rightLength = *(int*)((nint)right + 4);
        char* a = (char*)*(int*)left;
        char* b = (char*)*(int*)right;
        for (int i = 0; i < leftLength && i < rightLength; i++)
        {
            if (a[i] != b[i])
                return a[i] < b[i] ? 1 : 0;
        }
        return leftLength < rightLength ? 1 : 0;
    }

    internal static unsafe void SetText(Text* self, string value)
    {
        Destroy(self);
        char* buffer = (char*)@new((uint)(value.Length + 1) * 2u);
        for (int i = 0; i < value.Length; i++)
            buffer[i] = value[i];
        buffer[value.Length] = '\0';
        *(int*)self = (int)buffer;
        *(int*)((nint)self + 4) = value.Length;
        *(int*)((nint)self + 8) = value.Length;
    }

    // Record elements own a Text at 0 and plain data after it.

    private static unsafe void CopyRecord(void* self, void* source, uint size)
    {
        Initialize((Text*)self, (Text*)source);
        memmove((void*)((nint)self + 12), (void*)((nint)source + 12), size - 12u);
    }

    private static unsafe void DestroyRecord(void* self, uint flags)
    {
        Destroy((Text*)self);
        if ((flags & 1u) != 0u)
            delete(self);
    }

    /// <summary>
    /// Provider_Details owns the Texts at 0, 12 and 24, and a byte at 36.
    /// </summary>
    internal static unsafe Provider_Details* Initialize(Provider_Details* self, Provider_Details* source)
    {
        Initialize((Text*)self, (Text*)source);
        Initialize((Text*)((nint)self + 12), (Text*)((nint)source + 12));
        Initialize((Text*)((nint)self + 24), (Text*)((nint)source + 24));
        *(byte*)((nint)self + 36) = *(byte*)((nint)source + 36);
        return self;
    }

    internal static unsafe void Destroy(Provider_Details* self, uint flags)
    {
        Destroy((Text*)((nint)self + 12));
        Destroy((Text*)((nint)self + 24));
        DestroyRecord(self, flags);
    }

    internal static unsafe Responses.Conn_Property* Initialize(Responses.Conn_Property* self, Responses.Conn_Property* source)
    {
        CopyRecord(self, source, 56u);
        return self;
    }

    internal static unsafe Requests.Data_Property* Initialize(Requests.Data_Property* self, Requests.Data_Property* source)
    {
        CopyRecord(self, source, 64u);
        return self;
    }

    internal static unsafe Requests.String_Attribute* Initialize(Requests.String_Attribute* self, Requests.String_Attribute* source)
    {
        CopyRecord(self, source, 28u);
        return self;
    }

    internal static unsafe Responses.Inserted_Attribute* Initialize(Responses.Inserted_Attribute* self, Responses.Inserted_Attribute* source)
    {
        CopyRecord(self, source, 36u);
        return self;
    }

    internal static unsafe void Destroy(Responses.Conn_Property* self) => DestroyRecord(self, 0u);
    internal static unsafe void Destroy(Requests.Data_Property* self) => DestroyRecord(self, 0u);
    internal static unsafe void Destroy(Responses.Inserted_Attribute* self, uint flags) => DestroyRecord(self, flags);
    internal static unsafe void Destroy(Function* self) => DestroyRecord(self, 0u);
    internal static unsafe void Destroy(Argument* self, uint flags) => DestroyRecord(self, flags);

    /// <summary>
    /// Geometry_Data owns nothing; flags 1 frees its block.
    /// </summary>
    internal static unsafe void Destroy(Requests.Geometry_Data* self, uint flags)
    {
        if ((flags & 1u) != 0u)
            delete(self);
    }

    // The message and error logs write to standard output.

    internal static unsafe void print_line(char* line, bool flag)
    {
        Console.Out.WriteLine(new string(line));
    }

    internal static unsafe void printf_file(char* file, ushort indent)
    {
        foreach (string line in File.ReadAllLines(new string(file)))
            Console.Out.WriteLine(new string(' ', indent) + line);
    }

    internal static unsafe void Destroy(Stream_oblazo* stream)
    {
        Console.Out.Flush();
    }

    internal static unsafe void Release(int value)
    {
        delete((void*)value);
    }

    internal static unsafe Uid* Initialize(Uid* self)
    {
        Clear(self, 24u);
        return self;
    }

    internal static unsafe void Destroy(Callback_Base* self)
    {
    }

    internal static unsafe void Destroy(Requests.Request* self)
    {
    }

    internal static unsafe void Destroy(Requests.Commit_Request* self)
    {
    }

    internal static unsafe Responses.Response* Initialize(Responses.Response* self)
    {
        Clear(self, 36u);
        return self;
    }

    internal static unsafe void SetModel(Project* project, Text* model)
    {
        Assign((Text*)project, model);
    }

    internal static unsafe void fpk(Project* project, int value)
    {
        *(int*)((nint)project + 12) = value;
    }

    internal static unsafe void ReleaseModel(Project* project, uint handle)
    {
        delete((void*)handle);
    }

    /// <summary>
    /// A Request_Queue holds a vector of 24-byte Queued_Requests at 0; the task id is the int at 12.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasTask(Request_Queue* self, int task_id)
    {
        for (nint item = *(int*)self; item != *(int*)((nint)self + 4); item += 24)
        {
            if (*(int*)(item + 12) == task_id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Run at exit (RegisterServerExitHandler): releases the server's request queue.
    /// </summary>
    internal static unsafe void ReleaseServerQueue()
    {
        Destroy((std.mc*)((nint)server + 96));
    }

    /// <summary>
    /// Run at exit (RegisterExitHandler): releases the current project's model name.
    /// </summary>
    internal static unsafe void ReleaseProject()
    {
        Destroy((Text*)current_project);
    }
}

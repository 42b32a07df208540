using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static unsafe Project* _current_project;
    private static unsafe FDOServer* _avk;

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
    internal static unsafe FDOServer* avk
    {
        get
        {
            if (_avk == null)
            {
                FDOServer* server = (FDOServer*)@new(152u);
                Clear(server, 152u);
                dqp((Request_Queue*)((nint)server + 96), server);
                _avk = server;
            }
            return _avk;
        }
    }

    // A Text is 12 bytes: a UTF-16 buffer from @new at 0 (0 when empty), the length at 4 and the
    // capacity at 8.

    internal static unsafe Text* fnn(Text* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    internal static unsafe Text* fnn(Text* self, Text* source)
    {
        return fni(fnn(self), source);
    }

    /// <summary>
    /// Assigns a copy of source; assigning a Text to itself leaves it as it is.
    /// </summary>
    internal static unsafe Text* fni(Text* self, Text* source)
    {
        if (self == source)
            return self;
        int length = *(int*)((nint)source + 4);
        char* buffer = null;
        if (length != 0)
        {
            buffer = (char*)@new((uint)(length + 1) * 2u);
            if (buffer == null)
                foc();
            memmove(buffer, (void*)*(int*)source, (uint)length * 2u);
            buffer[length] = '\0';
        }
        fny(self);
        *(int*)self = (int)buffer;
        *(int*)((nint)self + 4) = length;
        *(int*)((nint)self + 8) = length;
        return self;
    }

    internal static unsafe void fny(Text* self)
    {
        delete((void*)*(int*)self);
        fnn(self);
    }

    /// <summary>
    /// 1 when left sorts before right, comparing the characters' codes, else 0.
    /// </summary>
    internal static unsafe int fma(Text* left, Text* right)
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
        fny(self);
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
        fnn((Text*)self, (Text*)source);
        memmove((void*)((nint)self + 12), (void*)((nint)source + 12), size - 12u);
    }

    private static unsafe void DestroyRecord(void* self, uint flags)
    {
        fny((Text*)self);
        if ((flags & 1u) != 0u)
            delete(self);
    }

    /// <summary>
    /// Provider_Details owns the Texts at 0, 12 and 24, and a byte at 36.
    /// </summary>
    internal static unsafe Provider_Details* dfo(Provider_Details* self, Provider_Details* source)
    {
        fnn((Text*)self, (Text*)source);
        fnn((Text*)((nint)self + 12), (Text*)((nint)source + 12));
        fnn((Text*)((nint)self + 24), (Text*)((nint)source + 24));
        *(byte*)((nint)self + 36) = *(byte*)((nint)source + 36);
        return self;
    }

    internal static unsafe void dgx(Provider_Details* self, uint flags)
    {
        fny((Text*)((nint)self + 12));
        fny((Text*)((nint)self + 24));
        DestroyRecord(self, flags);
    }

    internal static unsafe Responses.Conn_Property* dis(Responses.Conn_Property* self, Responses.Conn_Property* source)
    {
        CopyRecord(self, source, 56u);
        return self;
    }

    internal static unsafe Requests.Data_Property* eix(Requests.Data_Property* self, Requests.Data_Property* source)
    {
        CopyRecord(self, source, 64u);
        return self;
    }

    internal static unsafe Requests.String_Attribute* efl(Requests.String_Attribute* self, Requests.String_Attribute* source)
    {
        CopyRecord(self, source, 28u);
        return self;
    }

    internal static unsafe Responses.Inserted_Attribute* eme(Responses.Inserted_Attribute* self, Responses.Inserted_Attribute* source)
    {
        CopyRecord(self, source, 36u);
        return self;
    }

    internal static unsafe void did(Responses.Conn_Property* self) => DestroyRecord(self, 0u);
    internal static unsafe void eiy(Requests.Data_Property* self) => DestroyRecord(self, 0u);
    internal static unsafe void emo(Responses.Inserted_Attribute* self, uint flags) => DestroyRecord(self, flags);
    internal static unsafe void eca(Function* self) => DestroyRecord(self, 0u);
    internal static unsafe void ecd(Argument* self, uint flags) => DestroyRecord(self, flags);

    /// <summary>
    /// Geometry_Data owns nothing; flags 1 frees its block.
    /// </summary>
    internal static unsafe void efp(Requests.Geometry_Data* self, uint flags)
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

    internal static unsafe void fnk(Stream_oblazo* stream)
    {
        Console.Out.Flush();
    }

    internal static unsafe void fnx(int value)
    {
        delete((void*)value);
    }

    internal static unsafe Uid* fnb(Uid* self)
    {
        Clear(self, 24u);
        return self;
    }

    internal static unsafe void fos(Callback_Base* self)
    {
    }

    internal static unsafe void emz(Requests.Request* self)
    {
    }

    internal static unsafe void ege(Requests.Commit_Request* self)
    {
    }

    internal static unsafe Responses.Response* dia(Responses.Response* self)
    {
        Clear(self, 36u);
        return self;
    }

    internal static unsafe void fox(Project* project, Text* model)
    {
        fni((Text*)project, model);
    }

    internal static unsafe void fpk(Project* project, int value)
    {
        *(int*)((nint)project + 12) = value;
    }

    internal static unsafe void ftu(Project* project, uint handle)
    {
        delete((void*)handle);
    }

    /// <summary>
    /// A Request_Queue holds a vector of 24-byte Queued_Requests at 0; the task id is the int at 12.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool drb(Request_Queue* self, int task_id)
    {
        for (nint item = *(int*)self; item != *(int*)((nint)self + 4); item += 24)
        {
            if (*(int*)(item + 12) == task_id)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Run at exit (dfa): releases the server's request queue.
    /// </summary>
    internal static unsafe void dfb()
    {
        drc((std.mc*)((nint)avk + 96));
    }

    /// <summary>
    /// Run at exit (RegisterExitHandler): releases the current project's model name.
    /// </summary>
    internal static unsafe void drt()
    {
        fny((Text*)current_project);
    }
}

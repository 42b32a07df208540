/*
 * Low-level helpers for the request layer that work on raw memory laid out in 32-bit words.
 * Growable arrays are three pointers: the first element at offset 0, the end of the used elements
 * at 4 and the end of capacity at 8. Tree and list containers are reached through a head node, and
 * connections, transactions and requests are read and written at fixed field offsets. Append
 * routines grow an array through Reserve before building the new element at the used end. Tidy
 * routines destroy the elements, free the block and zero all three pointers, and the matching
 * Destroy routines just call them; the allocation helpers bound element counts so byte sizes fit
 * in 32 bits.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Copies the 24-byte elements in [first, last) to consecutive slots starting at destination
    /// and returns the slot just past the last one written. An empty range returns destination
    /// unchanged, and three elements return destination plus 72 bytes.
    /// </summary>
    internal static unsafe Queued_Request* CopyQueuedRequests(Queued_Request* first, Queued_Request* last, Queued_Request* destination)
    {
        Queued_Request* target = destination;
        for (Queued_Request* source = first; source != last; source = (Queued_Request*)((nint)source + 24))
        {
            // The Text at offset 0 is copied through Assign; the ints at 12 and 16 and the byte at 20
            // are copied as plain values.
            Assign((Text*)target, (Text*)source);
            *(int*)((nint)target + 12) = *(int*)((nint)source + 12);
            *(int*)((nint)target + 16) = *(int*)((nint)source + 16);
            *(byte*)((nint)target + 20) = *(byte*)((nint)source + 20);
            target = (Queued_Request*)((nint)target + 24);
        }
        // target has advanced 24 bytes per copied element, so it marks where a following copy
        // would continue.
        return target;
    }

    /// <summary>
    /// Forwards to the five-argument overload, adding a _Nonscalar_ptr_iterator_tag value; the tag
    /// carries no data and only decides which overload is called.
    /// </summary>
    internal static unsafe Queued_Request* CopyQueuedRequests(Queued_Request* first, Queued_Request* last, Queued_Request* destination, std.me* allocator)
    {
        return CopyQueuedRequests(first, last, destination, allocator, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Passes the address of ReleaseProject to _atexit_m so it is called during the runtime's exit
    /// processing.
    /// </summary>
    internal static unsafe void RegisterExitHandler()
    {
        _atexit_m((delegate*<void>)(&ReleaseProject));
    }

    /// <summary>
    /// The Line_3d, Arc_3d and Point_6d Destroy overloads have empty bodies, so destroying those
    /// geometries does no work here.
    /// </summary>
    internal static unsafe void Destroy(Line_3d* line)
    {
    }

    internal static unsafe void Destroy(Arc_3d* arc)
    {
    }

    internal static unsafe void Destroy(Point_6d* point)
    {
    }

    /// <summary>
    /// Copies the array's first-element pointer at offset 0 into the iterator at result and returns
    /// result, so the call can be used inside an expression.
    /// </summary>
    internal static unsafe std.ok* GetBegin(std.lw* vector, std.ok* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    /// <summary>
    /// Reads the word at offset 4 instead, which the append routines move past each new element, so
    /// the iterator marks the one-past-last position.
    /// </summary>
    internal static unsafe std.ok* GetEnd(std.lw* vector, std.ok* result)
    {
        *(int*)result = *(int*)((nint)vector + 4);
        return result;
    }

    /// <summary>
    /// Hands the holder to Release. The collection Destroy overloads below do the same after
    /// casting to their matching short-named type.
    /// </summary>
    internal static unsafe void Destroy(oo* holder)
    {
        Release(holder);
    }

    internal static unsafe void Destroy(FdoCurveStringCollection* collection)
    {
        Release((mm*)collection);
    }

    /// <summary>
    /// Each collection keeps its element count as a 32-bit int at offset 20, and every GetCount
    /// overload in this group reads that same offset.
    /// </summary>
    internal static unsafe int GetCount(mm* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoLineStringCollection* collection)
    {
        Release((mh*)collection);
    }

    internal static unsafe int GetCount(mh* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoPointCollection* collection)
    {
        Release((mi*)collection);
    }

    internal static unsafe int GetCount(mi* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoCurvePolygonCollection* collection)
    {
        Release((mo*)collection);
    }

    internal static unsafe int GetCount(mo* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoPolygonCollection* collection)
    {
        Release((ml*)collection);
    }

    internal static unsafe int GetCount(ml* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoRingCollection* collection)
    {
        Release((mn*)collection);
    }

    internal static unsafe int GetCount(mn* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoLinearRingCollection* collection)
    {
        Release((mj*)collection);
    }

    internal static unsafe int GetCount(mj* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoCurveSegmentCollection* collection)
    {
        Release((mk*)collection);
    }

    internal static unsafe int GetCount(mk* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    internal static unsafe void Destroy(FdoDirectPositionCollection* collection)
    {
        Release((lt*)collection);
    }

    internal static unsafe int GetCount(lt* collection)
    {
        return *(int*)((nint)collection + 20);
    }

    /// <summary>
    /// WFS connections report support for queries, filters and transactions but not rasters. The
    /// WMS helpers further down report rasters only. None of these answers reads the connection.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsQueries(WFS_Connection* connection)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsFilters(WFS_Connection* connection)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsTransactions(WFS_Connection* connection)
    {
        return true;
    }

    /// <summary>
    /// The state is fixed at Connected, and Close has an empty body, so closing does not change
    /// what GetState returns.
    /// </summary>
    internal static unsafe Connection_State GetState(WFS_Connection* connection)
    {
        return Connection_State.Connected;
    }

    internal static unsafe void Close(WFS_Connection* connection)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsRasters(WFS_Connection* connection)
    {
        return false;
    }

    /// <summary>
    /// Calls the schema-aware ParseFilter with the Schemas object embedded at offset 116 of the
    /// connection and the connection itself cast to Connection. The other arguments are passed on
    /// unchanged and its result is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ParseFilter(WFS_Connection* connection, Text* filter, Text* error, std.bu* elements, Requests.WFS.WFS_Feature_Request* cur_request, Pipes.Connected_Pipe* pipe)
    {
        return ParseFilter((Schemas*)((nint)connection + 116), filter, error, (Connection*)connection, elements, cur_request, pipe);
    }

    /// <summary>
    /// Deletes the head node whose address is the container's first word; that word is not cleared
    /// afterwards.
    /// </summary>
    internal static unsafe void FreeHead(std.oz* container)
    {
        delete((void*)*(int*)container);
    }

    internal static unsafe void FreeHead(std.pa* container)
    {
        delete((void*)*(int*)container);
    }

    /// <summary>
    /// Releases an array of 52-byte Function elements. A zero first pointer means no block is held,
    /// so nothing happens. Otherwise each element is destroyed, the block freed and all three
    /// pointers zeroed, which turns a second Tidy into a no-op.
    /// </summary>
    internal static unsafe void Tidy(std.oy* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            DestroyRange(vector, (Function*)(*(int*)vector), (Function*)(*(int*)((nint)vector + 4)));
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Copies the container's first word, its head pointer, into the iterator at result.
    /// </summary>
    internal static unsafe std.ph* GetBegin(std.ow* container, std.ph* result)
    {
        *(int*)result = *(int*)container;
        return result;
    }

    internal static unsafe std.pk* GetBegin(std.ox* container, std.pk* result)
    {
        *(int*)result = *(int*)container;
        return result;
    }

    /// <summary>
    /// Function elements are 52 bytes apart and each is destroyed with Destroy(Function*).
    /// </summary>
    internal static unsafe void DestroyRange(std.oy* vector, Function* first, Function* last)
    {
        for (Function* current = first; current != last; current = (Function*)((nint)current + 52))
        {
            Destroy(current);
        }
    }

    /// <summary>
    /// Two iterators are equal when their single stored pointer word matches; nothing checks that
    /// both come from the same container.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.os* left, std.os* right)
    {
        return *(int*)left == *(int*)right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.ot* left, std.ot* right)
    {
        return *(int*)left == *(int*)right;
    }

    /// <summary>
    /// Head and size are zeroed first, then the head is replaced by the node AllocateHead returns.
    /// </summary>
    internal static unsafe std.pe* InitializeContainer(std.pe* container, std.pd* comparer)
    {
        *(int*)container = 0;
        *(int*)((nint)container + 4) = 0;
        *(int*)container = (int)AllocateHead(container);
        return container;
    }

    /// <summary>
    /// Frees a subtree. The right child at offset 8 is erased by recursion, while the left child at
    /// offset 0 is followed by the loop, so recursion depth grows only along right links. Each
    /// node's Text at offset 16 is destroyed before the node is deleted. The walk stops at a node
    /// whose byte at offset 13 is nonzero, and that node is left in place.
    /// </summary>
    internal static unsafe void EraseTree(std.ox* tree, std.pl* node)
    {
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            EraseTree(tree, (std.pl*)(*(int*)((nint)node + 8)));
            // The left link is read before delete because the node's memory cannot be read once it
            // is freed.
            std.pl* left = (std.pl*)(*(int*)node);
            Destroy((Text*)((nint)node + 16));
            delete(node);
            node = left;
        }
    }

    /// <summary>
    /// Same construction as the other InitializeContainer: the head and size words are cleared,
    /// then the head is replaced by the node AllocateHead returns.
    /// </summary>
    internal static unsafe std.pg* InitializeContainer(std.pg* container, std.pf* comparer)
    {
        *(int*)container = 0;
        *(int*)((nint)container + 4) = 0;
        *(int*)container = (int)AllocateHead(container);
        return container;
    }

    /// <summary>
    /// Only the node pointer is stored in the iterator; the owner argument is not read.
    /// </summary>
    internal static unsafe std.ps* InitializeIterator(std.ps* iterator, std.pj* node, std.pn* owner)
    {
        *(int*)iterator = (int)node;
        return iterator;
    }

    internal static unsafe std.pt* InitializeIterator(std.pt* iterator, std.pl* node, std.po* owner)
    {
        *(int*)iterator = (int)node;
        return iterator;
    }

    internal static unsafe std.pj* AllocateNodes(uint count, std.pj* hint)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (56512727u < count || (memory = @new(count * 76u)) == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (std.pj*)memory;
    }

    /// <summary>
    /// Same scheme for 32-byte nodes. 134217727 * 32 = 4294967264 is the last size below 2^32, so
    /// any larger count calls ThrowBadAlloc instead of wrapping to a small request.
    /// </summary>
    internal static unsafe std.pl* AllocateNodes(uint count, std.pl* hint)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (134217727u < count || (memory = @new(count * 32u)) == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (std.pl*)memory;
    }

    /// <summary>
    /// Same as the Function Tidy but for 40-byte Argument elements, each destroyed in place with
    /// Destroy(current, 0u) before the block is freed.
    /// </summary>
    internal static unsafe void Tidy(std.pu* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            Argument* last = (Argument*)(*(int*)((nint)vector + 4));
            for (Argument* current = (Argument*)(*(int*)vector); current != last; current = (Argument*)((nint)current + 40))
            {
                Destroy(current, 0u);
            }
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Destroys the 40-byte Argument elements in [first, last) but frees no storage; the vector
    /// argument is not read.
    /// </summary>
    internal static unsafe void DestroyRange(std.pu* vector, Argument* first, Argument* last)
    {
        for (Argument* current = first; current != last; current = (Argument*)((nint)current + 40))
        {
            Destroy(current, 0u);
        }
    }

    /// <summary>
    /// Zeroes the three words at offsets 0, 4 and 8 and returns the handler for use in the same
    /// expression.
    /// </summary>
    internal static unsafe WFS_Transaction_Handler* Initialize(WFS_Transaction_Handler* handler)
    {
        *(int*)handler = 0;
        *(int*)((nint)handler + 4) = 0;
        *(int*)((nint)handler + 8) = 0;
        return handler;
    }

    /// <summary>
    /// Stores the feature item at offset 20 and the class definition at 16, and writes the two
    /// flags as single bytes at 24 and 25. The Text at offset 4 is not touched here;
    /// SetFeatureClass fills it through Assign.
    /// </summary>
    internal static unsafe void Initialize(WFS_Transaction* transaction, Requests.Feature_Item* item, FdoClassDefinition* class_def, [MarshalAs(UnmanagedType.U1)] bool allow_z, [MarshalAs(UnmanagedType.U1)] bool ignore_ids)
    {
        *(int*)((nint)transaction + 20) = (int)item;
        *(int*)((nint)transaction + 16) = (int)class_def;
        *(bool*)((nint)transaction + 24) = allow_z;
        *(bool*)((nint)transaction + 25) = ignore_ids;
    }

    internal static unsafe void SetFeatureClass(WFS_Transaction* transaction, Text* feature_class)
    {
        Assign((Text*)((nint)transaction + 4), feature_class);
    }

    /// <summary>
    /// Builds a wide-string buffer from the zero-terminated UTF-16 text t and stores its length in
    /// code units at offset 2052. Texts under 1024 units are copied, terminator included, into the
    /// 2048-byte inline area at offset 0, and the pointer at 2048 is set to zero. Longer texts get
    /// a heap block of (length + 1) * 2 bytes whose address is stored at 2048.
    /// </summary>
    internal static unsafe Wide_Buffer* InitializeWideBuffer(Wide_Buffer* buffer, char* t)
    {
        char* end = t;
        while (*(short*)end != 0)
        {
            end = (char*)((nint)end + 2);
        }
        // Halving the byte distance gives code units. For a five-character t, end stops 10 bytes
        // past t and length is 5.
        int length = (int)((nint)end - (nint)t >> 1);
        *(int*)((nint)buffer + 2052) = length;
        if ((uint)length < 1024u)
        {
            char* source = t;
            // The inline copy writes through source plus this fixed distance, so one pointer walks
            // both strings. Five characters plus the terminator fill 12 bytes.
            int offset = (int)((nint)buffer - (nint)t);
            short ch;
            do
            {
                ch = *(short*)source;
                *(short*)(offset + (nint)source) = ch;
                source = (char*)((nint)source + 2);
            } while (ch != 0);
            *(int*)((nint)buffer + 2048) = 0;
        }
        else
        {
            // Example: a length of 1024 allocates (1024 + 1) << 1 = 2050 bytes, enough for every
            // unit and the terminator.
            void* memory = malloc((uint)(length + 1 << 1));
            *(int*)((nint)buffer + 2048) = (int)memory;
            char* source = t;
            void* target = memory;
            short ch;
            do
            {
                ch = *(short*)source;
                *(short*)target = ch;
                source = (char*)((nint)source + 2);
                target = (void*)((nint)target + 2);
            } while (ch != 0);
        }
        return buffer;
    }

    internal static unsafe void Destroy(std.px* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Appends a pointer. Reserve runs only when the end pointer equals the capacity end at offset
    /// 8, that is, when the array is full; the new slot is then the one at the end pointer.
    /// </summary>
    internal static unsafe void PushBack(std.px* vector, WFS_Transaction** value)
    {
        uint end = (uint)(*(int*)((nint)vector + 4));
        // The first pointer counts as inside and the end pointer as outside, so only a value
        // pointing at an existing element takes the index path.
        if ((nuint)value < end && (uint)(*(int*)vector) <= (nuint)value)
        {
            // The index counts 4-byte elements and is taken before Reserve can move the storage.
            nint index = (nint)value - *(int*)vector >> 2;
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            WFS_Transaction** source = (WFS_Transaction**)(index * 4 + *(int*)vector);
            WFS_Transaction** target = (WFS_Transaction**)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    *(int*)target = *(int*)source;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 4;
        }
        else
        {
            // The value lies outside the storage, so growth cannot move it and it is read after
            // Reserve.
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            WFS_Transaction** target = (WFS_Transaction**)(*(int*)((nint)vector + 4));
            if (target != null)
            {
                *(int*)target = *(int*)value;
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 4;
        }
    }

    /// <summary>
    /// Empties the array by moving the end pointer back to the first. The block and its capacity
    /// stay allocated, and the stored pointers are not released.
    /// </summary>
    internal static unsafe void Clear(std.px* vector)
    {
        OrphanAll((std._Container_base0*)vector);
        *(int*)((nint)vector + 4) = *(int*)vector;
    }

    internal static unsafe void Destroy(qd* container)
    {
        Release(container);
    }

    /// <summary>
    /// Frees the block of transaction pointers and zeroes the three words; only the block is
    /// deleted, not what the pointers point to. A zero first pointer skips everything.
    /// </summary>
    internal static unsafe void Tidy(std.px* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// WMS connections answer false for queries and transactions.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsQueries(WMS_Connection* connection)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsRasters(WMS_Connection* connection)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SupportsTransactions(WMS_Connection* connection)
    {
        return false;
    }

    internal static unsafe Connection_State GetState(WMS_Connection* connection)
    {
        return Connection_State.Connected;
    }

    internal static unsafe void Close(WMS_Connection* connection)
    {
    }

    /// <summary>
    /// Returns the address of the TiXmlDocument embedded at offset 28 of the connection, so it is
    /// valid only while the connection is.
    /// </summary>
    internal static unsafe TD.TiXmlDocument* GetDocument(WMS_Connection* connection)
    {
        return (TD.TiXmlDocument*)((nint)connection + 28);
    }

    /// <summary>
    /// Each GetRequestType overload returns a fixed tag for its request kind without reading the
    /// request.
    /// </summary>
    internal static unsafe Requests.Request_Type GetRequestType(Requests.Aggregates_Request* request)
    {
        return Requests.Request_Type.Aggregates;
    }

    /// <summary>
    /// A String_Attribute begins with its Text, so destroying it means destroying that Text;
    /// DestroyRange below relies on the same layout.
    /// </summary>
    internal static unsafe void Destroy(Requests.String_Attribute* attribute)
    {
        Destroy((Text*)attribute);
    }

    internal static unsafe void Destroy(std.qf* container)
    {
        Release(container);
    }

    internal static unsafe void Destroy(std.lf* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Same scheme as the pointer append, with 28-byte elements copied by Initialize. The index needs a
    /// division because 28 is no power of two. Example: an element 56 bytes past the start has
    /// index 2.
    /// </summary>
    internal static unsafe void PushBack(std.lf* vector, Requests.String_Attribute* value)
    {
        uint end = (uint)(*(int*)((nint)vector + 4));
        if ((nuint)value < end && (uint)(*(int*)vector) <= (nuint)value)
        {
            nint index = ((nint)value - *(int*)vector) / 28;
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            // The aliased copy is read through the address rebuilt from index after Reserve, not
            // through value, because Reserve may have moved the elements.
            Requests.String_Attribute* source = (Requests.String_Attribute*)(index * 28 + *(int*)vector);
            Requests.String_Attribute* target = (Requests.String_Attribute*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, source);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 28;
        }
        else
        {
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            Requests.String_Attribute* target = (Requests.String_Attribute*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, value);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 28;
        }
    }

    internal static unsafe void Destroy(std.bu* vector)
    {
        Tidy(vector);
    }

    internal static unsafe void Destroy(std.ql* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Tidy for 28-byte String_Attribute elements: they are destroyed through DestroyRange, then
    /// the block is freed and the pointers zeroed.
    /// </summary>
    internal static unsafe void Tidy(std.lf* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            DestroyRange(vector, (Requests.String_Attribute*)(*(int*)vector), (Requests.String_Attribute*)(*(int*)((nint)vector + 4)));
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Frees the std.bu array's block and zeroes its words without destroying elements one by one.
    /// </summary>
    internal static unsafe void Tidy(std.bu* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Geometry_Data elements are 16 bytes apart, and each is destroyed with Destroy(current, 0u)
    /// before the block is freed.
    /// </summary>
    internal static unsafe void Tidy(std.ql* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            Requests.Geometry_Data* last = (Requests.Geometry_Data*)(*(int*)((nint)vector + 4));
            for (Requests.Geometry_Data* current = (Requests.Geometry_Data*)(*(int*)vector); current != last; current = (Requests.Geometry_Data*)((nint)current + 16))
            {
                Destroy(current, 0u);
            }
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Each 28-byte element is destroyed as the Text it starts with.
    /// </summary>
    internal static unsafe void DestroyRange(std.lf* vector, Requests.String_Attribute* first, Requests.String_Attribute* last)
    {
        for (Requests.String_Attribute* current = first; current != last; current = (Requests.String_Attribute*)((nint)current + 28))
        {
            Destroy((Text*)current);
        }
    }

    /// <summary>
    /// Stores the element address in the iterator; owner is not read.
    /// </summary>
    internal static unsafe std.qn* InitializeIterator(std.qn* iterator, Requests.Geometry_Data* element, std._Container_base0* owner)
    {
        *(int*)iterator = (int)element;
        return iterator;
    }

    /// <summary>
    /// A Capabilities_Request is destroyed as its Request base at the same address.
    /// </summary>
    internal static unsafe void Destroy(Requests.Capabilities_Request* request)
    {
        Destroy((Requests.Request*)request);
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Capabilities_Request* request)
    {
        return Requests.Request_Type.Capabilities;
    }

    /// <summary>
    /// Accepts any element: returns true without reading request_elem.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Parse(Requests.Capabilities_Request* request, TD.TiXmlElement* request_elem)
    {
        return true;
    }

    /// <summary>
    /// A zero handle means there is nothing to release, so ReleaseModel is skipped.
    /// </summary>
    internal static unsafe void Destroy(Requests.Auto_Delete_Model* model)
    {
        uint handle = (uint)(*(int*)model);
        if (handle != 0u)
        {
            ReleaseModel(current_project, handle);
        }
    }

    /// <summary>
    /// The Feature_Item is treated as an std.lw pointer array at its start, so destroying it frees
    /// that array's block through Tidy.
    /// </summary>
    internal static unsafe void Destroy(Requests.Feature_Item* item)
    {
        Tidy((std.lw*)item);
    }

    /// <summary>
    /// Allocates 36 bytes and constructs the response with Initialize. If Initialize throws, the finally block
    /// frees the memory. A failed allocation returns null without constructing anything.
    /// </summary>
    internal static unsafe Responses.Response* CreateResponse(Requests.Commit_Request* request)
    {
        Responses.Response* memory = (Responses.Response*)@new(36u);
        bool constructed = false;
        Responses.Response* response;
        try
        {
            if (memory != null)
            {
                response = Initialize(memory);
            }
            else
            {
                response = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(memory);
            }
        }
        return response;
    }

    /// <summary>
    /// Every commit request passes validation.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Validate(Requests.Commit_Request* request)
    {
        return true;
    }

    internal static unsafe void Destroy(std.lw* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Same scheme as the other pointer append, growing through Reserve.
    /// </summary>
    internal static unsafe void PushBack(std.lw* vector, String_Base** value)
    {
        uint end = (uint)(*(int*)((nint)vector + 4));
        if ((nuint)value < end && (uint)(*(int*)vector) <= (nuint)value)
        {
            // Shifting by 2 turns the byte distance into an index of 4-byte pointers: 12 bytes
            // past the start is index 3.
            nint index = (nint)value - *(int*)vector >> 2;
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            String_Base** source = (String_Base**)(index * 4 + *(int*)vector);
            String_Base** target = (String_Base**)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    *(int*)target = *(int*)source;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 4;
        }
        else
        {
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            String_Base** target = (String_Base**)(*(int*)((nint)vector + 4));
            if (target != null)
            {
                *(int*)target = *(int*)value;
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 4;
        }
    }

    internal static unsafe std.qz* GetBegin(std.qy* container, std.qz* result)
    {
        *(int*)result = *(int*)container;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.qw* left, std.qw* right)
    {
        return *(int*)left == *(int*)right;
    }

    internal static unsafe void FreeHead(std.rc* container)
    {
        delete((void*)*(int*)container);
    }

    /// <summary>
    /// Moves the end pointer back to the first, keeping the block and its capacity.
    /// </summary>
    internal static unsafe void Clear(std.lw* vector)
    {
        OrphanAll((std._Container_base0*)vector);
        *(int*)((nint)vector + 4) = *(int*)vector;
    }

    /// <summary>
    /// Frees the block of String_Base pointers; the strings they point to are not released here.
    /// </summary>
    internal static unsafe void Tidy(std.lw* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Same zero-then-AllocateHead construction as the other InitializeContainer overloads, with
    /// the container cast to std.rh for the allocation.
    /// </summary>
    internal static unsafe std.rc* InitializeContainer(std.rc* container, std.cj* tag, std.rf* allocator)
    {
        *(int*)container = 0;
        *(int*)((nint)container + 4) = 0;
        *(int*)container = (int)AllocateHead((std.rh*)container);
        return container;
    }

    /// <summary>
    /// The allocator argument is not read; the node is freed with delete.
    /// </summary>
    internal static unsafe void FreeNode(std.rh* allocator, std.rg* node)
    {
        delete(node);
    }

    internal static unsafe std.rj* InitializeIterator(std.rj* iterator, std.rg* node, std.ri* owner)
    {
        *(int*)iterator = (int)node;
        return iterator;
    }

    /// <summary>
    /// Has an empty body, so the pointers in the range are left untouched.
    /// </summary>
    internal static unsafe void DestroyRange(String_Base** first, String_Base** last, std.re* allocator)
    {
    }

    /// <summary>
    /// Same bound scheme for 72-byte nodes: 59652323 * 72 = 4294967256 still fits in 32 bits.
    /// </summary>
    internal static unsafe std.rg* AllocateNodes(uint count, std.rg* hint)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (59652323u < count || (memory = @new(count * 72u)) == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (std.rg*)memory;
    }

    /// <summary>
    /// Copies the pointers as raw bytes with memmove, which allows overlapping ranges, and returns
    /// the slot just past the last copied pointer. Three pointers give a size of 12 and a result of
    /// destination plus 12 bytes; an empty range returns destination.
    /// </summary>
    internal static unsafe String_Base** CopyPointers(String_Base** first, String_Base** last, String_Base** destination, std.re* allocator)
    {
        // The shift and multiply round the byte distance down to whole 4-byte elements.
        uint size = (uint)(((nint)last - (nint)first >> 2) * 4);
        return (String_Base**)((nint)memmove(destination, first, size) + (int)size);
    }

    /// <summary>
    /// Same body as the four-argument overload; the scalar tag only selects this signature.
    /// </summary>
    internal static unsafe String_Base** CopyPointers(String_Base** first, String_Base** last, String_Base** destination, std.re* allocator, std._Scalar_ptr_iterator_tag tag)
    {
        uint size = (uint)(((nint)last - (nint)first >> 2) * 4);
        return (String_Base**)((nint)memmove(destination, first, size) + (int)size);
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Create_Feature_Request* request)
    {
        return Requests.Request_Type.CreateFeature;
    }

    internal static unsafe void Destroy(std.rn* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Same scheme with 64-byte elements copied by Initialize, so the index is a shift by 6.
    /// </summary>
    internal static unsafe void PushBack(std.rn* vector, Requests.Data_Property* value)
    {
        uint end = (uint)(*(int*)((nint)vector + 4));
        if ((nuint)value < end && (uint)(*(int*)vector) <= (nuint)value)
        {
            // Example: an element 192 bytes past the start has index 192 >> 6 = 3, and its address
            // is rebuilt as the start plus 3 * 64 after Reserve.
            nint index = (nint)value - *(int*)vector >> 6;
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            Requests.Data_Property* source = (Requests.Data_Property*)(index * 64 + *(int*)vector);
            Requests.Data_Property* target = (Requests.Data_Property*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, source);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 64;
        }
        else
        {
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            Requests.Data_Property* target = (Requests.Data_Property*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, value);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 64;
        }
    }

    internal static unsafe void Destroy(std.rp* container)
    {
        Release(container);
    }

    /// <summary>
    /// Tidy for 64-byte Data_Property elements, destroyed through DestroyRange before the block is
    /// freed and the pointers zeroed.
    /// </summary>
    internal static unsafe void Tidy(std.rn* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            DestroyRange(vector, (Requests.Data_Property*)(*(int*)vector), (Requests.Data_Property*)(*(int*)((nint)vector + 4)));
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    internal static unsafe void DestroyRange(std.rn* vector, Requests.Data_Property* first, Requests.Data_Property* last)
    {
        for (Requests.Data_Property* current = first; current != last; current = (Requests.Data_Property*)((nint)current + 64))
        {
            Destroy(current);
        }
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Create_Schema_Request* request)
    {
        return Requests.Request_Type.CreateSchema;
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Delete_Feature_Request* request)
    {
        return Requests.Request_Type.DeleteFeature;
    }

    /// <summary>
    /// Delete and insert requests are destroyed as their Commit_Request base at the same address.
    /// </summary>
    internal static unsafe void Destroy(Requests.Delete_From_Feature_Request* request)
    {
        Destroy((Requests.Commit_Request*)request);
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Delete_From_Feature_Request* request)
    {
        return Requests.Request_Type.DeleteFromFeature;
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Delete_Schema_Request* request)
    {
        return Requests.Request_Type.DeleteSchema;
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Feature_Request* request)
    {
        return Requests.Request_Type.SelectFeature;
    }

    /// <summary>
    /// Only the Text at offset 20 is constructed; the helper's other bytes are left as they were.
    /// </summary>
    internal static unsafe Requests.Property_Read_Helper* Initialize(Requests.Property_Read_Helper* helper)
    {
        Initialize((Text*)((nint)helper + 20));
        return helper;
    }

    /// <summary>
    /// Mirrors Initialize by destroying that same Text at offset 20.
    /// </summary>
    internal static unsafe void Destroy(Requests.Property_Read_Helper* helper)
    {
        Destroy((Text*)((nint)helper + 20));
    }

    internal static unsafe void Destroy(Requests.Insert_Into_Feature_Request* request)
    {
        Destroy((Requests.Commit_Request*)request);
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Insert_Into_Feature_Request* request)
    {
        return Requests.Request_Type.InsertIntoFeature;
    }

    /// <summary>
    /// Constructs the Uid at offset 0 and zeroes the three words of the attribute array at offset
    /// 24. The array starts empty, so its Tidy skips freeing until something has been appended.
    /// </summary>
    internal static unsafe Responses.Inserted_String_Details* Initialize(Responses.Inserted_String_Details* details)
    {
        Initialize((Uid*)details);
        std.sj* attributes = (std.sj*)((nint)details + 24);
        *(int*)attributes = 0;
        *(int*)((nint)attributes + 4) = 0;
        *(int*)((nint)attributes + 8) = 0;
        return details;
    }

    /// <summary>
    /// Releases the attribute array at offset 24 through Tidy.
    /// </summary>
    internal static unsafe void Destroy(Responses.Inserted_String_Details* details)
    {
        Tidy((std.sj*)((nint)details + 24));
    }

    /// <summary>
    /// Same scheme with 36-byte elements copied by Initialize.
    /// </summary>
    internal static unsafe void PushBack(std.sj* vector, Responses.Inserted_Attribute* value)
    {
        uint end = (uint)(*(int*)((nint)vector + 4));
        if ((nuint)value < end && (uint)(*(int*)vector) <= (nuint)value)
        {
            // Example: an element 72 bytes past the start has index 72 / 36 = 2, and after Reserve
            // its copy is read from the new start plus 72 bytes.
            nint index = ((nint)value - *(int*)vector) / 36;
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            Responses.Inserted_Attribute* source = (Responses.Inserted_Attribute*)(index * 36 + *(int*)vector);
            Responses.Inserted_Attribute* target = (Responses.Inserted_Attribute*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, source);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 36;
        }
        else
        {
            if ((int)end == *(int*)((nint)vector + 8))
            {
                Reserve(vector, 1u);
            }
            Responses.Inserted_Attribute* target = (Responses.Inserted_Attribute*)(*(int*)((nint)vector + 4));
            bool constructed = false;
            try
            {
                if (target != null)
                {
                    Initialize(target, value);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(target, target);
                }
            }
            *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + 36;
        }
    }

    /// <summary>
    /// Inserted_Attribute elements are 36 bytes apart. Each is destroyed with Destroy(current, 0u)
    /// before the block is freed and the pointers zeroed.
    /// </summary>
    internal static unsafe void Tidy(std.sj* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            Responses.Inserted_Attribute* last = (Responses.Inserted_Attribute*)(*(int*)((nint)vector + 4));
            for (Responses.Inserted_Attribute* current = (Responses.Inserted_Attribute*)(*(int*)vector); current != last; current = (Responses.Inserted_Attribute*)((nint)current + 36))
            {
                Destroy(current, 0u);
            }
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    internal static unsafe void Destroy(Requests.Property_Request* request)
    {
        Destroy((Requests.Request*)request);
    }

    internal static unsafe Requests.Request_Type GetRequestType(Requests.Property_Request* request)
    {
        return Requests.Request_Type.DescribeFeatureType;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Parse(Requests.Property_Request* request, TD.TiXmlElement* request_elem)
    {
        return true;
    }

    internal static unsafe void Destroy(std.gk* vector)
    {
        Tidy(vector);
    }

    /// <summary>
    /// Tidy for the Conn_Property array: destroys the range from the first pointer to the end
    /// pointer, frees the block and zeroes the three words. Nothing happens if the first pointer is
    /// already zero.
    /// </summary>
    internal static unsafe void Tidy(std.gk* vector)
    {
        if (*(int*)vector != 0)
        {
            OrphanAll((std._Container_base0*)vector);
            DestroyRange(vector, (Responses.Conn_Property*)*(int*)vector, (Responses.Conn_Property*)*(int*)((nint)vector + 4));
            delete((void*)*(int*)vector);
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }
}

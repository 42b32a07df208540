/*
 * Low-level helpers that work on native objects through raw pointers and fixed byte offsets, with
 * every stored pointer held as a 32-bit int. They cover default answers and accessors for
 * attribute mappings, growable arrays, tree and list containers, narrow strings, connections, the
 * request queue and server, log forwarding, and destructors that hand off to base-type
 * destructors. The array helpers share one layout: the word at offset 0 is the start of storage,
 * offset 4 is one past the last used entry, and offset 8 is the end of capacity. Push-back methods
 * grow through Reserve and then write at offset 4, while Clear and Tidy move that word back or
 * zero all three. Tree and list containers must get their head node from AllocateHead before any
 * insert. Shared state lives in the static fields server and current_project.
 */
using System;
using System.Runtime.InteropServices;
using std;

internal partial class Module1
{
    /// <summary>
    /// Nothing here needs releasing, so destroying a Colour does no work.
    /// </summary>
    internal static unsafe void Destroy(Colour* self)
    {
    }

    /// <summary>
    /// Both log types are destroyed as the Stream_oblazo they start with, so cleanup happens only
    /// in that base destructor.
    /// </summary>
    internal static unsafe void Destroy(Message_Log_Messages* self)
    {
        Destroy((Stream_oblazo*)self);
    }

    internal static unsafe void Destroy(Error_Log_Messages* self)
    {
        Destroy((Stream_oblazo*)self);
    }

    /// <summary>
    /// Base answer shared by every mapping kind that does not replace it: always false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dag(Base_Mapping* self)
    {
        return false;
    }

    /// <summary>
    /// Base mappings place no limit on elements: any pointer, null included, gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AcceptsElement(Base_Mapping* self, Element* elem)
    {
        return true;
    }

    /// <summary>
    /// Base default for every value type is Not_Supported. dag answers false, and AcceptsElement accepts any
    /// element.
    /// </summary>
    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, int* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Text* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Colour* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, char* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, double* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, long* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    /// <summary>
    /// Gives the same base Not_Supported answer as the dan overloads for an int value.
    /// </summary>
    internal static unsafe Attribute_Mapping_Status fye(Base_Mapping* self, int* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Date_Time* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Attributes* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Uid* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    internal static unsafe Attribute_Mapping_Status dan(Base_Mapping* self, Time* value)
    {
        return Attribute_Mapping_Status.Not_Supported;
    }

    /// <summary>
    /// Each mapping kind returns its own constant. Callers can tell Attribute, Property, Vertex and
    /// Segment mappings apart through these, even when holding a Base_Mapping pointer.
    /// </summary>
    internal static unsafe Attribute_Mapping_Type GetMappingType(Attribute_Mapping* self)
    {
        return Attribute_Mapping_Type.Attribute;
    }

    /// <summary>
    /// The element pointer that SetElement stored at offset 4 is read back. The attributes sit 24
    /// bytes into that element, so an element at address 1000 gives attributes at 1024. When no
    /// element is set (0), the result is null rather than address 24.
    /// </summary>
    internal static unsafe Attributes* GetAttributes(Attribute_Mapping* self)
    {
        int element = *(int*)((nint)self + 4);
        return element != 0 ? (Attributes*)(element + 24) : (Attributes*)null;
    }

    /// <summary>
    /// Empty on purpose: this call does nothing for attribute mappings and has no effect on state.
    /// </summary>
    internal static unsafe void dax(Attribute_Mapping* self)
    {
    }
    internal static unsafe void daf(Base_Mapping* self)
    {
    }
    /// <summary>
    /// Only the element pointer at offset 4 is stored. No ownership is taken, so the element must
    /// outlive the mapping.
    /// </summary>
    internal static unsafe void SetElement(Base_Mapping* self, Element* elem)
    {
        *(int*)((nint)self + 4) = (int)elem;
    }

    /// <summary>
    /// The three Text fields at offsets 8, 20 and 36 are copied with Assign, so each copy owns its
    /// own text, and the byte at 32 is copied directly. The element pointer at offset 4 is not
    /// copied; the copy keeps whatever element it already had.
    /// </summary>
    internal static unsafe void CopyTo(Base_Mapping* self, Base_Mapping* copy)
    {
        Assign((Text*)((nint)copy + 8), (Text*)((nint)self + 8));
        Assign((Text*)((nint)copy + 20), (Text*)((nint)self + 20));
        *(byte*)((nint)copy + 32) = *(byte*)((nint)self + 32);
        Assign((Text*)((nint)copy + 36), (Text*)((nint)self + 36));
    }

    internal static unsafe Attribute_Mapping_Type GetMappingType(Property_Mapping* self)
    {
        return Attribute_Mapping_Type.Property;
    }

    /// <summary>
    /// Property mappings add no parsing of their own, so the node goes straight to the base parser
    /// and its result is returned unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Parse(Property_Mapping* self, TD.TiXmlNode* node)
    {
        return Parse((Base_Mapping*)self, node);
    }

    /// <summary>
    /// Unlike the base SetElement, this also clears the word at offset 52, so nothing stored there
    /// for an earlier element carries over.
    /// </summary>
    internal static unsafe void SetElement(Vertex_Attribute_Mapping* self, Element* elem)
    {
        *(int*)((nint)self + 4) = (int)elem;
        *(int*)((nint)self + 52) = 0;
    }

    internal static unsafe Attribute_Mapping_Type GetMappingType(Vertex_Attribute_Mapping* self)
    {
        return Attribute_Mapping_Type.Vertex;
    }

    /// <summary>
    /// Same two writes as the vertex version in the other order. Neither reads the other, so the
    /// order does not change the result.
    /// </summary>
    internal static unsafe void SetElement(Segment_Attribute_Mapping* self, Element* elem)
    {
        *(int*)((nint)self + 52) = 0;
        *(int*)((nint)self + 4) = (int)elem;
    }

    internal static unsafe Attribute_Mapping_Type GetMappingType(Segment_Attribute_Mapping* self)
    {
        return Attribute_Mapping_Type.Segment;
    }

    /// <summary>
    /// Only the pointer stored at offset 2048 is released, and only when it is set. An object whose
    /// pointer was never set is destroyed without calling free.
    /// </summary>
    internal static unsafe void Destroy(Wide_Buffer* self)
    {
        char* buffer = (char*)*(int*)((nint)self + 2048);
        if (buffer != null)
        {
            free(buffer);
        }
    }

    internal static unsafe void Destroy(std.bt* self)
    {
        Tidy(self);
    }

    /// <summary>
    /// Moving the end word back to the start empties the array but keeps its allocation. The
    /// entries are raw Element pointers, so nothing is destroyed per entry and the elements
    /// themselves are not freed.
    /// </summary>
    internal static unsafe void Clear(std.bt* self)
    {
        OrphanAll((std._Container_base0*)self);
        *(int*)((nint)self + 4) = *(int*)self;
    }

    /// <summary>
    /// Appends an Element pointer (4-byte entries). An alias into the storage is turned into an
    /// index, shifted by 2 because each entry is 4 bytes, before Reserve may move the storage.
    /// </summary>
    internal static unsafe void PushBack(std.bu* self, Element** _Val)
    {
        // When _Val lies in the range [start, end), it points at one of the array's own entries.
        uint last = (uint)*(int*)((nint)self + 4);
        bool inside = (nuint)_Val < last && (uint)*(int*)self <= (nuint)_Val;
        if (inside)
        {
            // The shift by 2 divides the byte distance by 4. For example, an entry 12 bytes past
            // the start is index 3.
            nint index = ((nint)_Val - *(int*)self) >> 2;
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            // The source is worked out again from the start, which may have changed, so the copy
            // reads the live entry and not the released block.
            Element** source = (Element**)(index * 4 + *(int*)self);
            Element** slot = (Element**)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                // A null slot means there was no storage to write into; the end word is still
                // advanced below.
                if (slot != null)
                    *slot = *source;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Element** slot = (Element**)*(int*)((nint)self + 4);
            if (slot != null)
                *slot = *_Val;
        }
        *(int*)((nint)self + 4) += 4;
    }

    /// <summary>
    /// The head node pointer at offset 0 is freed. The other nodes must already be erased, or they
    /// stay allocated.
    /// </summary>
    internal static unsafe void FreeHead(std.ce* self)
    {
        delete((void*)*(int*)self);
    }

    internal static unsafe void FreeHead(std.cf* self)
    {
        delete((void*)*(int*)self);
    }

    /// <summary>
    /// A null start means there is nothing allocated, so the call does nothing and is safe to
    /// repeat. After the block is freed, all three words are zeroed so a later Reserve starts from
    /// empty.
    /// </summary>
    internal static unsafe void Tidy(std.bt* self)
    {
        if (*(int*)self == 0)
            return;
        OrphanAll((std._Container_base0*)self);
        delete((void*)*(int*)self);
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
    }

    /// <summary>
    /// The Text comparison returns an int, and any nonzero result counts as less.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Less(std.cj* self, Text* _Left, Text* _Right)
    {
        return Less(_Left, _Right) != 0;
    }

    /// <summary>
    /// The head and size are zeroed first, so the object is in a defined state even if the head
    /// allocation in AllocateHead fails. The head node has to exist before any insert.
    /// </summary>
    internal static unsafe std.cf* InitializeContainer(std.cf* self, std.cj* comparer, std.ck* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = (int)AllocateHead((std.cm*)self);
        return self;
    }

    /// <summary>
    /// Only the node block is freed. Any value inside the node must already be destroyed.
    /// </summary>
    internal static unsafe void FreeNode(std.cm* self, std.cl* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Only the node pointer is stored; the owning list pointer is not kept.
    /// </summary>
    internal static unsafe std.co* InitializeIterator(std.co* self, std.cl* _Pnode, std.cn* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    /// <summary>
    /// Same set-up as the other InitializeContainer overloads: zero both words, then allocate the
    /// head.
    /// </summary>
    internal static unsafe std.cg* InitializeContainer(std.cg* self, std.ck* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = (int)AllocateHead((std.cm*)self);
        return self;
    }

    /// <summary>
    /// The loop runs until it reaches a node whose byte at offset 13 is set, and that node is not
    /// freed here. Each pass recurses into the child at offset 8 and then walks on through the node
    /// at offset 0. This way only one side uses the call stack, and tree depth along the offset 0
    /// side costs no recursion.
    /// </summary>
    internal static unsafe void EraseTree(std.ca* self, std.cp* _Rootnode)
    {
        std.cp* node = _Rootnode;
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            EraseTree(self, (std.cp*)*(int*)((nint)node + 8));
            node = (std.cp*)*(int*)node;
            // The next node is saved before the current one is freed, so the walk never reads
            // freed memory. The value at offset 16 is released with Tidy before its node is
            // deleted.
            Tidy((std.bo*)((nint)_Rootnode + 16), true, 0u);
            delete(_Rootnode);
            _Rootnode = node;
        }
    }

    internal static unsafe void EraseTree(std.cd* self, std.cl* _Rootnode)
    {
        std.cl* node = _Rootnode;
        // Same walk as EraseTree(std.ca*), but the value at offset 16 is a Text and is destroyed with Destroy(Text*).
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            EraseTree(self, (std.cl*)*(int*)((nint)node + 8));
            node = (std.cl*)*(int*)node;
            Destroy((Text*)((nint)_Rootnode + 16));
            delete(_Rootnode);
            _Rootnode = node;
        }
    }

    /// <summary>
    /// The head is allocated last. If AllocateHead throws, the object is left with both words at
    /// zero, not with stale values.
    /// </summary>
    internal static unsafe std.cm* InitializeContainer(std.cm* self, std.ck* allocator)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = (int)AllocateHead(self);
        return self;
    }

    internal static unsafe std.cl* AllocateNodes(uint _Count, std.cl* hint)
    {
        void* memory = null;
        if (_Count != 0u)
        {
            // 153391689 is the largest count whose byte size still fits in 32 bits: 153391689 * 28
            // = 4294967292. A larger count or a failed allocation goes to ThrowBadAlloc. A zero count
            // returns null without allocating.
            if (153391689u < _Count || (memory = @new(_Count * 28u)) == null)
            {
                ThrowBadAlloc();
                return (std.cl*)null;
            }
        }
        return (std.cl*)memory;
    }

    /// <summary>
    /// Tidy with true releases any allocated buffer.
    /// </summary>
    internal static unsafe void Destroy(std.bn* self)
    {
        Tidy(self, true, 0u);
    }

    /// <summary>
    /// Empty: the finally blocks in the push-back methods that call this with a slot free nothing.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Size and capacity are zeroed and Tidy resets the object before Assign runs, so Assign starts from
    /// an empty string.
    /// </summary>
    internal static unsafe std.bn* Initialize(std.bn* self, sbyte* _Ptr)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        Tidy(self, false, 0u);
        // An empty C string gives length 0 without scanning, and Assign then gets an empty range.
        uint length = 0u;
        if (*_Ptr != 0)
        {
            sbyte* end = _Ptr;
            do
            {
                end++;
            }
            while (*end != 0);
            // The scan stops at the first zero byte, so "abc" ends with end three bytes past _Ptr
            // and gives length 3. The terminator is not counted.
            length = (uint)(end - _Ptr);
        }
        Assign(self, _Ptr, length);
        return self;
    }

    internal static unsafe void RegisterServerExitHandler()
    {
        // Registers ReleaseServerQueue to run when the process exits.
        _atexit_m((delegate*<void>)(&ReleaseServerQueue));
    }

    /// <summary>
    /// The id lives at offset 24 and is a plain field, read and written with no checks.
    /// </summary>
    internal static unsafe int GetId(Connection* self)
    {
        return *(int*)((nint)self + 24);
    }

    internal static unsafe void SetId(Connection* self, int id)
    {
        *(int*)((nint)self + 24) = id;
    }

    /// <summary>
    /// An address inside the connection is returned, not a copy, so changes through it change the
    /// connection, and it is valid only while the connection lives.
    /// </summary>
    internal static unsafe Property_Set* GetProperties(Connection* self)
    {
        return (Property_Set*)((nint)self + 16);
    }

    /// <summary>
    /// Base connections always answer true here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dfn(Connection* self)
    {
        return true;
    }

    internal static unsafe void Destroy(std.fa* self)
    {
        Tidy(self);
    }

    /// <summary>
    /// Appends a 40-byte Provider_Details copied by Initialize. It guards against an alias into the
    /// storage the same way PushBack(std.gj*, Text*) does.
    /// </summary>
    internal static unsafe void PushBack(std.fa* self, Provider_Details* _Val)
    {
        uint last = (uint)*(int*)((nint)self + 4);
        bool inside = (nuint)_Val < last && (uint)*(int*)self <= (nuint)_Val;
        if (inside)
        {
            nint index = ((nint)_Val - *(int*)self) / 40;
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Provider_Details* source = (Provider_Details*)(index * 40 + *(int*)self);
            Provider_Details* slot = (Provider_Details*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, source);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Provider_Details* slot = (Provider_Details*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, _Val);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        *(int*)((nint)self + 4) += 40;
    }

    /// <summary>
    /// Each 40-byte entry is destroyed, then the end word moves back to the start. The capacity is
    /// kept for reuse.
    /// </summary>
    internal static unsafe void Clear(std.fa* self)
    {
        OrphanAll((std._Container_base0*)self);
        Provider_Details* end = (Provider_Details*)*(int*)((nint)self + 4);
        Provider_Details* item = (Provider_Details*)*(int*)self;
        while (item != end)
        {
            Destroy(item, 0u);
            item = (Provider_Details*)((nint)item + 40);
        }
        *(int*)((nint)self + 4) = *(int*)self;
    }

    internal static unsafe void FreeHead(std.ff* self)
    {
        delete((void*)*(int*)self);
    }

    /// <summary>
    /// The range is half-open: _Last itself is not destroyed, and equal pointers destroy nothing.
    /// </summary>
    internal static unsafe void DestroyRange(std.fa* self, Provider_Details* _First, Provider_Details* _Last)
    {
        Provider_Details* item = _First;
        while (item != _Last)
        {
            Destroy(item, 0u);
            item = (Provider_Details*)((nint)item + 40);
        }
    }

    /// <summary>
    /// Each 40-byte entry is destroyed with Destroy(Provider_Details*, 0) before the block is freed. The pointers are then
    /// zeroed, as in Tidy(std.bt*).
    /// </summary>
    internal static unsafe void Tidy(std.fa* self)
    {
        if (*(int*)self == 0)
            return;
        OrphanAll((std._Container_base0*)self);
        Provider_Details* end = (Provider_Details*)*(int*)((nint)self + 4);
        Provider_Details* item = (Provider_Details*)*(int*)self;
        while (item != end)
        {
            Destroy(item, 0u);
            item = (Provider_Details*)((nint)item + 40);
        }
        delete((void*)*(int*)self);
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
    }

    /// <summary>
    /// A begin iterator is just the node pointer at offset 0, written into result, which is also
    /// returned.
    /// </summary>
    internal static unsafe std.fj* GetBegin(std.fc* self, std.fj* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }

    internal static unsafe void FreeNode(std.fh* self, std.fk* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Two iterators are equal only when they hold the same node pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.ez* self, std.ez* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    internal static unsafe std.fn* InitializeIterator(std.fn* self, std.fk* _Pnode, std.fl* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    /// <summary>
    /// Forwards with a non-scalar tag, so each Provider_Details is copied through its own copy
    /// logic and not as raw bytes.
    /// </summary>
    internal static unsafe Provider_Details* CopyProviderDetails(Provider_Details* _First, Provider_Details* _Last, Provider_Details* _Dest, std.fi* _Al)
    {
        return CopyProviderDetails(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// The three 12-byte Text fields at 0, 12 and 24 are copied with Assign, so each keeps its own
    /// storage, and the byte at 36 is copied directly. Returning self lets calls be chained.
    /// </summary>
    internal static unsafe Provider_Details* Assign(Provider_Details* self, Provider_Details* source)
    {
        Assign((Text*)self, (Text*)source);
        Assign((Text*)((nint)self + 12), (Text*)((nint)source + 12));
        Assign((Text*)((nint)self + 24), (Text*)((nint)source + 24));
        *(byte*)((nint)self + 36) = *(byte*)((nint)source + 36);
        return self;
    }

    /// <summary>
    /// 107374182 is the largest count whose size in 40-byte nodes fits in 32 bits: 107374182 * 40 =
    /// 4294967280. A larger count or a failed allocation goes to ThrowBadAlloc, and a count of zero
    /// returns null.
    /// </summary>
    internal static unsafe std.fk* AllocateNodes(uint _Count, std.fk* hint)
    {
        void* memory = null;
        if (_Count != 0u)
        {
            if (107374182u < _Count || (memory = @new(_Count * 40u)) == null)
            {
                ThrowBadAlloc();
                return (std.fk*)null;
            }
        }
        return (std.fk*)memory;
    }

    internal static unsafe void Destroy(fu* self)
    {
        Destroy((Text*)self);
    }

    /// <summary>
    /// Sets the byte at offset 32 to 1; nothing here clears it again.
    /// </summary>
    internal static unsafe void dhq(FDO_Connection* self)
    {
        *(sbyte*)((nint)self + 32) = 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool dht(FDO_Connection* self)
    {
        return false;
    }

    /// <summary>
    /// The stored pointer at offset 28 is returned as is, with no reference taken, so the caller
    /// must not release it.
    /// </summary>
    internal static unsafe FdoIConnection* GetFdoConnection(FDO_Connection* self)
    {
        return (FdoIConnection*)*(int*)((nint)self + 28);
    }

    /// <summary>
    /// Appends a copy of *_Val to a vector of 12-byte Text entries. If _Val points into the
    /// vector's own storage, its position is kept as an index before growing, because Reserve may move
    /// the storage and leave _Val pointing at freed memory. The source is then worked out again
    /// from the new base.
    /// </summary>
    internal static unsafe void PushBack(std.gj* self, Text* _Val)
    {
        uint last = (uint)*(int*)((nint)self + 4);
        bool inside = (nuint)_Val < last && (uint)*(int*)self <= (nuint)_Val;
        if (inside)
        {
            // Dividing by the 12-byte entry size turns the alias into an index; an entry 36 bytes
            // past the start is index 3.
            nint index = ((nint)_Val - *(int*)self) / 12;
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Text* source = (Text*)(index * 12 + *(int*)self);
            Text* slot = (Text*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                // Initialize makes a full copy, so the new entry owns its own text even when the
                // source is another entry.
                if (slot != null)
                    Initialize(slot, source);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Text* slot = (Text*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, _Val);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        *(int*)((nint)self + 4) += 12;
    }

    internal static unsafe void Destroy(std.gj* self)
    {
        Tidy(self);
    }

    /// <summary>
    /// Appends a 56-byte Conn_Property copied by Initialize. It guards against an alias into the storage
    /// the same way PushBack(std.gj*, Text*) does.
    /// </summary>
    internal static unsafe void PushBack(std.gk* self, Responses.Conn_Property* _Val)
    {
        uint last = (uint)*(int*)((nint)self + 4);
        bool inside = (nuint)_Val < last && (uint)*(int*)self <= (nuint)_Val;
        if (inside)
        {
            nint index = ((nint)_Val - *(int*)self) / 56;
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Responses.Conn_Property* source = (Responses.Conn_Property*)(index * 56 + *(int*)self);
            Responses.Conn_Property* slot = (Responses.Conn_Property*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, source);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Responses.Conn_Property* slot = (Responses.Conn_Property*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, _Val);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        *(int*)((nint)self + 4) += 56;
    }

    /// <summary>
    /// Each Text is destroyed through DestroyRange before the block is freed, so text storage owned
    /// by the entries is released, not leaked.
    /// </summary>
    internal static unsafe void Tidy(std.gj* self)
    {
        if (*(int*)self == 0)
            return;
        OrphanAll((std._Container_base0*)self);
        DestroyRange(self, (Text*)*(int*)self, (Text*)*(int*)((nint)self + 4));
        delete((void*)*(int*)self);
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
    }

    internal static unsafe void DestroyRange(std.gj* self, Text* _First, Text* _Last)
    {
        Text* item = _First;
        while (item != _Last)
        {
            Destroy(item);
            item = (Text*)((nint)item + 12);
        }
    }

    /// <summary>
    /// Each 56-byte Conn_Property is destroyed in order up to, but not including, _Last.
    /// </summary>
    internal static unsafe void DestroyRange(std.gk* self, Responses.Conn_Property* _First, Responses.Conn_Property* _Last)
    {
        Responses.Conn_Property* item = _First;
        while (item != _Last)
        {
            Destroy(item);
            item = (Responses.Conn_Property*)((nint)item + 56);
        }
    }

    /// <summary>
    /// Destroying the lock object releases the lock by calling Unlock.
    /// </summary>
    internal static unsafe void Destroy(CSingleLock* self)
    {
        Unlock(self);
    }

    /// <summary>
    /// The critical section sits at offset 8 and is set up with a spin count of 0. On success the
    /// result is 0.
    /// </summary>
    internal static unsafe int Initialize(CCriticalSection* self)
    {
        if (InitializeCriticalSectionAndSpinCount((_RTL_CRITICAL_SECTION*)((nint)self + 8), 0u) == 0)
        {
            uint lastError = GetLastError();
            // When GetLastError reports a positive code, its low 16 bits are joined with a fixed
            // high part to form a failure code. Zero or a value that is already negative as an int
            // is returned unchanged.
            return (int)lastError <= 0 ? (int)lastError : (int)(lastError & 65535u | 2147942400u);
        }
        return 0;
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.SimpleKeyingInterface* self)
    {
    }

    /// <summary>
    /// Returns the static server pointer shared by this class; it is null until something assigns
    /// it.
    /// </summary>
    internal static unsafe FDOServer* GetServer()
    {
        return server;
    }

    /// <summary>
    /// The request queue is embedded at offset 96 of the server, so the question goes to that
    /// queue.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasTask(FDOServer* self, int task_id)
    {
        return HasTask((Request_Queue*)((nint)self + 96), task_id);
    }

    /// <summary>
    /// The project's model is set before the response is built. If Initialize throws, the 36-byte block is
    /// freed. A failed allocation gives a null response.
    /// </summary>
    internal static unsafe Responses.Response* SetModel(FDOServer* self, Text* model)
    {
        // The model is set on the static current_project before any allocation, so it stays
        // changed even if building the response fails afterwards.
        SetModel(current_project, model);
        fpk(current_project, 0);
        Responses.Response* memory = (Responses.Response*)@new(36u);
        Responses.Response* response;
        bool constructed = false;
        try
        {
            // A null block from new gives a null response with no construction. If Initialize
            // throws, constructed stays false and the finally block frees the 36 bytes before the
            // exception continues.
            response = memory != null ? Initialize(memory) : (Responses.Response*)null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
                delete(memory);
        }
        return response;
    }

    /// <summary>
    /// Starting from position 0 with the largest possible count copies all of _Right, whatever its
    /// length.
    /// </summary>
    internal static unsafe std.bn* Initialize(std.bn* self, std.bn* _Right)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        Tidy(self, false, 0u);
        Assign(self, _Right, 0u, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// A begin iterator is just the node pointer at offset 0, written into result, which is also
    /// returned.
    /// </summary>
    internal static unsafe std.hi* GetBegin(std.hh* self, std.hi* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(std.hd* self, std.hd* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    internal static unsafe void FreeHead(std.hw* self)
    {
        delete((void*)*(int*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.SHA1* self)
    {
        Destroy((CryptoPP_oblazo.hk*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.hp* self)
    {
        Destroy((CryptoPP_oblazo.AlgorithmParametersBase*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.hq* self)
    {
        Destroy((CryptoPP_oblazo.AlgorithmParametersBase*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.ht* self)
    {
        Destroy((CryptoPP_oblazo.DES_EDE2.Base*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.hu* self)
    {
        Destroy((CryptoPP_oblazo.DES_EDE2.Base*)self);
    }

    /// <summary>
    /// The buffer pointer at offset 140 and its size at offset 136 go to Deallocate together, so
    /// both fields must match the allocation.
    /// </summary>
    internal static unsafe void Destroy(CryptoPP_oblazo.RawDES* self)
    {
        Deallocate((CryptoPP_oblazo.ih*)self, *(int*)((nint)self + 140), (uint)*(int*)((nint)self + 136));
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.hj* self)
    {
    }

    internal static unsafe std.ie* InitializeIterator(std.ie* self, std.ia* _Pnode, std.ic* _Plist)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    internal static unsafe void EraseTree(std.hh* self, std.ia* _Rootnode)
    {
        std.ia* node = _Rootnode;
        // Same walk as EraseTree(std.ca*). The nodes hold nothing that needs destroying, so each is simply freed.
        while (*(sbyte*)((nint)node + 13) == 0)
        {
            EraseTree(self, (std.ia*)*(int*)((nint)node + 8));
            node = (std.ia*)*(int*)node;
            delete(_Rootnode);
            _Rootnode = node;
        }
    }

    /// <summary>
    /// 178956970 is the largest count whose size in 24-byte nodes fits in 32 bits: 178956970 * 24 =
    /// 4294967280. A larger count or a failed allocation goes to ThrowBadAlloc, and zero returns
    /// null.
    /// </summary>
    internal static unsafe std.ia* AllocateNodes(uint _Count, std.ia* hint)
    {
        void* memory = null;
        if (_Count != 0u)
        {
            if (178956970u < _Count || (memory = @new(_Count * 24u)) == null)
            {
                ThrowBadAlloc();
                return (std.ia*)null;
            }
        }
        return (std.ia*)memory;
    }

    /// <summary>
    /// Both pointers, at offsets 8 and 12, must be nonzero; if either is unset the callback counts
    /// as not valid and 0 is returned.
    /// </summary>
    internal static unsafe int IsValid(Element_Callback* self)
    {
        return *(int*)((nint)self + 8) != 0 && *(int*)((nint)self + 12) != 0 ? 1 : 0;
    }

    /// <summary>
    /// The pointer at offset 8 is returned with no check, so it can be null when IsValid gives 0.
    /// </summary>
    internal static unsafe Element_Base* GetElement(Element_Callback* self)
    {
        return (Element_Base*)*(int*)((nint)self + 8);
    }

    internal static unsafe void Destroy(Element_Callback* self)
    {
        Destroy((Callback_Base*)self);
    }

    internal static unsafe void FreeNode(std.hh* self, std.ia* _Newnode)
    {
        delete(_Newnode);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.ik* self)
    {
        Destroy((CryptoPP_oblazo.AlgorithmParametersBase*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.il* self)
    {
        Destroy((CryptoPP_oblazo.AlgorithmParametersBase*)self);
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.im* self)
    {
        Destroy((CryptoPP_oblazo.AlgorithmParametersBase*)self);
    }

    /// <summary>
    /// One specific failure code goes to AfxThrowMemoryException; every other code goes to
    /// AfxThrowOleException.
    /// </summary>
    internal static void AtlThrow(int hr)
    {
        if (hr == -2147024882)
            AfxThrowMemoryException();
        AfxThrowOleException(hr);
    }

    internal static unsafe void Move(std.bn* self, std.bn* _Right)
    {
        // A capacity word below 16 means the text is held inside the object. Then size + 1 bytes
        // are copied, so the terminator comes too: a 5-character string copies 6 bytes.
        if ((uint)*(int*)((nint)_Right + 20) < 16u)
        {
            uint count = (uint)(*(int*)((nint)_Right + 16) + 1);
            if (count != 0u)
                memmove(self, _Right, count);
        }
        else
        {
            // Otherwise only the heap pointer is taken over, and the source pointer is then
            // zeroed, so the buffer has one owner and is not freed twice.
            sbyte** slot = (sbyte**)self;
            bool moved = false;
            try
            {
                if (self != null)
                    *(int*)self = *(int*)_Right;
                moved = true;
            }
            finally
            {
                if (!moved)
                    delete(slot, self);
            }
            *(int*)_Right = 0;
        }
        *(int*)((nint)self + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)self + 20) = *(int*)((nint)_Right + 20);
        // Size and capacity are copied before _Right is reset. Tidy with false then leaves the
        // source empty without freeing the buffer that self now owns.
        Tidy(_Right, false, 0u);
    }

    internal static unsafe std.lh* GetBegin(std.lf* self, std.lh* result)
    {
        *(int*)result = *(int*)self;
        return result;
    }

    /// <summary>
    /// The end iterator is the word at offset 4, one past the last used entry.
    /// </summary>
    internal static unsafe std.lh* GetEnd(std.lf* self, std.lh* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    /// <summary>
    /// Only the element pointer is stored; the vector pointer is ignored.
    /// </summary>
    internal static unsafe std.li* InitializeIterator(std.li* self, Requests.String_Attribute* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)self = (int)_Parg;
        return self;
    }

    internal static unsafe void Destroy(Point_3d* self)
    {
    }

    /// <summary>
    /// Both fields are cleared after Release, so the object no longer refers to the released value.
    /// </summary>
    internal static unsafe void Destroy(lu* self)
    {
        Release(*(int*)((nint)self + 8));
        *(int*)self = 0;
        *(int*)((nint)self + 8) = 0;
    }

    /// <summary>
    /// Same steps as Destroy(lu): release the value at offset 8, then clear both fields.
    /// </summary>
    internal static unsafe void Destroy(lv* self)
    {
        Release(*(int*)((nint)self + 8));
        *(int*)self = 0;
        *(int*)((nint)self + 8) = 0;
    }

    /// <summary>
    /// Message and error lines both go to print_line with false, so this path does not tell the two
    /// logs apart.
    /// </summary>
    internal static unsafe void message_log_add_line(char* line)
    {
        print_line(line, false);
    }

    /// <summary>
    /// Files for both logs go to printf_file with the indent passed through unchanged.
    /// </summary>
    internal static unsafe void message_log_add_file(char* file, ushort indent)
    {
        printf_file(file, indent);
    }

    internal static unsafe void error_log_add_line(char* line)
    {
        print_line(line, false);
    }

    internal static unsafe void error_log_add_file(char* file, ushort indent)
    {
        printf_file(file, indent);
    }

    /// <summary>
    /// Same set-up as InitializeContainer(std.cf*), with the head node allocated by AllocateHead.
    /// </summary>
    internal static unsafe Property_Set* Initialize(Property_Set* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = (int)AllocateHead((std.fh*)self);
        return self;
    }

    /// <summary>
    /// FindOrInsert gives the value slot for key, adding one if it is missing. Assign then
    /// overwrites it, so setting a key twice keeps only the last value.
    /// </summary>
    internal static unsafe void SetProperty(Property_Set* self, Text* key, Text* val)
    {
        Assign(FindOrInsert((std.fb*)self, key), val);
    }

    /// <summary>
    /// Same steps as PushBack(std.gj*, Text*): the index is taken before Reserve, so appending one of the vector's own
    /// entries still copies the right value.
    /// </summary>
    internal static unsafe void Append(std.gj* self, Text* _Val)
    {
        uint last = (uint)*(int*)((nint)self + 4);
        bool inside = (nuint)_Val < last && (uint)*(int*)self <= (nuint)_Val;
        if (inside)
        {
            nint index = ((nint)_Val - *(int*)self) / 12;
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Text* source = (Text*)(index * 12 + *(int*)self);
            Text* slot = (Text*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, source);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        else
        {
            if ((int)last == *(int*)((nint)self + 8))
                Reserve(self, 1u);
            Text* slot = (Text*)*(int*)((nint)self + 4);
            bool constructed = false;
            try
            {
                if (slot != null)
                    Initialize(slot, _Val);
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    delete(slot, slot);
            }
        }
        *(int*)((nint)self + 4) += 12;
    }

    /// <summary>
    /// Same set-up as the other InitializeContainer overloads, with the head taken from
    /// AllocateHead.
    /// </summary>
    internal static unsafe std.ff* InitializeContainer(std.ff* self, std.cj* comparer, std.lz* _Al)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)self = (int)AllocateHead((std.fh*)self);
        return self;
    }

    internal static unsafe void Destroy(Queued_Request* self)
    {
        Destroy((Text*)self);
    }

    /// <summary>
    /// Only the pointer is stored at offset 48; the queue does not own the server.
    /// </summary>
    internal static unsafe void SetServer(Request_Queue* self, FDOServer* server)
    {
        *(int*)((nint)self + 48) = (int)server;
    }

    /// <summary>
    /// The Text is copied with Assign. The other three fields are copied directly.
    /// </summary>
    internal static unsafe Queued_Request* Assign(Queued_Request* self, Queued_Request* source)
    {
        Assign((Text*)self, (Text*)source);
        *(int*)((nint)self + 12) = *(int*)((nint)source + 12);
        *(int*)((nint)self + 16) = *(int*)((nint)source + 16);
        *(byte*)((nint)self + 20) = *(byte*)((nint)source + 20);
        return self;
    }

    internal static unsafe void Destroy(std.mc* self)
    {
        Tidy(self);
    }

    /// <summary>
    /// Entries are destroyed, then the end word moves back to the start, so the capacity stays
    /// allocated for later pushes.
    /// </summary>
    internal static unsafe void Clear(std.mc* self)
    {
        OrphanAll((std._Container_base0*)self);
        DestroyRange(self, (Queued_Request*)*(int*)self, (Queued_Request*)*(int*)((nint)self + 4));
        *(int*)((nint)self + 4) = *(int*)self;
    }

    /// <summary>
    /// Only the Text at the start of each 24-byte entry needs destroying. Assign copies the two ints
    /// and the byte by plain assignment.
    /// </summary>
    internal static unsafe void DestroyRange(std.mc* self, Queued_Request* _First, Queued_Request* _Last)
    {
        Queued_Request* queuedRequestPtr = _First;
        while (queuedRequestPtr != _Last)
        {
            Destroy((Text*)queuedRequestPtr);
            queuedRequestPtr = (Queued_Request*)((nint)queuedRequestPtr + 24);
        }
    }

    /// <summary>
    /// Does nothing when there is no storage; otherwise it destroys the entries, frees the block
    /// and zeroes all three words, so calling it twice is harmless.
    /// </summary>
    internal static unsafe void Tidy(std.mc* self)
    {
        if (*(int*)self == 0)
            return;
        OrphanAll((std._Container_base0*)self);
        DestroyRange(self, (Queued_Request*)*(int*)self, (Queued_Request*)*(int*)((nint)self + 4));
        delete((void*)*(int*)self);
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
    }

    /// <summary>
    /// Only the element pointer is stored; the vector pointer is not kept.
    /// </summary>
    internal static unsafe std.mb* InitializeIterator(std.mb* self, Queued_Request* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)self = (int)_Parg;
        return self;
    }
}

// Stand-ins for the outside code that Module1 calls: the C runtime's heap and memmove, Win32's
// critical sections and last error, MFC's exceptions and locks, the C++ library's strings, vectors
// and trees, Crypto++ and FDO's collections. Every block that Module1 stores is kept in a 32-bit
// int, so the heap hands out memory from a region mapped below 2 GB.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("libc")]
    private static extern nint mmap(nint address, nuint length, int protection, int flags, int fd, nint offset);

    [DllImport("libc")]
    private static extern int munmap(nint address, nuint length);

    [DllImport("libc", EntryPoint = "memmove")]
    private static extern unsafe void* libc_memmove(void* destination, void* source, nuint count);

    private const uint RegionSize = 256u << 20;
    private static readonly object HeapLock = new object();
    private static readonly Dictionary<uint, Stack<nint>> FreeBlocks = new Dictionary<uint, Stack<nint>>();
    private static nint _heapNext, _heapEnd;
    [ThreadStatic] private static uint _lastError;

    /// <summary>
    /// Maps a read-write region below 2 GB, trying address hints from 1 GB down.
    /// </summary>
    private static void MapRegion()
    {
        for (long hint = 0x40000000; hint > 0; hint -= 0x08000000)
        {
            // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE
            nint region = mmap((nint)hint, RegionSize, 3, 0x4022, -1, 0);
            if (region != -1 && (long)region + RegionSize <= 0x80000000L)
            {
                _heapNext = region;
                _heapEnd = region + (nint)RegionSize;
                return;
            }
            if (region != -1)
                munmap(region, RegionSize);
        }
        throw new OutOfMemoryException("No address space below 2 GB");
    }

    /// <summary>operator new: a block of the low region (freed blocks of the same size are reused), null when it is full.</summary>
    internal static unsafe void* @new(uint size)
    {
        uint rounded = (uint)Math.Min(((ulong)size + 7) & ~7ul, uint.MaxValue - 7);
        lock (HeapLock)
        {
            if (FreeBlocks.TryGetValue(rounded, out Stack<nint> free) && free.Count != 0)
                return (void*)free.Pop();
            if (_heapEnd == 0)
                MapRegion();
            if ((ulong)(_heapEnd - _heapNext) < rounded + 8ul)
                return null;
            *(uint*)_heapNext = rounded;
            nint block = _heapNext + 8;
            _heapNext += (nint)(rounded + 8);
            return (void*)block;
        }
    }

    /// <summary>operator delete: gives the block back for reuse; null is ignored.</summary>
    internal static unsafe void delete(void* pointer)
    {
        if (pointer == null)
            return;
        uint rounded = *(uint*)((nint)pointer - 8);
        lock (HeapLock)
        {
            if (!FreeBlocks.TryGetValue(rounded, out Stack<nint> free))
                FreeBlocks[rounded] = free = new Stack<nint>();
            free.Push((nint)pointer);
        }
    }

    internal static unsafe void* malloc(uint size) => @new(size);

    internal static unsafe void free(void* pointer) => delete(pointer);

    /// <summary>The C library's memmove, which copies overlapping ranges in either direction.</summary>
    internal static unsafe void* memmove(void* destination, void* source, uint count) => libc_memmove(destination, source, count);

    /// <summary>std::_Xbad_alloc</summary>
    internal static void ThrowBadAlloc() => throw new OutOfMemoryException("bad allocation");

    /// <summary>Runs the function when the process exits.</summary>
    internal static unsafe void _atexit_m(delegate*<void> function)
    {
        nint address = (nint)function;
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)address)();
    }

    /// <summary>Debug iterators are off: there is nothing to orphan.</summary>
    internal static unsafe void OrphanAll(std._Container_base0* container)
    {
    }

    internal static unsafe int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* section, uint spinCount)
    {
        if (section == null)
        {
            _lastError = 87; // ERROR_INVALID_PARAMETER
            return 0;
        }
        return 1;
    }

    internal static uint GetLastError() => _lastError;

    internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

    internal static void AfxThrowOleException(int hr) => throw new COMException("OLE exception", hr);

    /// <summary>CSingleLock::Unlock: clears the acquired flag.</summary>
    internal static unsafe void Unlock(CSingleLock* self)
    {
        *(int*)((nint)self + 8) = 0;
    }

    // std::string (24 bytes): 16 inline bytes or a heap pointer at 0, size at 16, capacity at 20;
    // inline while the capacity is below 16.
    private static unsafe sbyte* Chars(std.bn* self) =>
        *(uint*)((nint)self + 20) < 16u ? (sbyte*)self : (sbyte*)*(int*)self;

    /// <summary>_Tidy: frees a heap buffer when built, keeping newSize characters inline.</summary>
    internal static unsafe void Tidy(std.bn* self, bool built, uint newSize)
    {
        if (built && *(uint*)((nint)self + 20) >= 16u)
        {
            void* heap = (void*)*(int*)self;
            if (newSize != 0u)
                memmove(self, heap, newSize);
            delete(heap);
        }
        *(int*)((nint)self + 20) = 15;
        *(int*)((nint)self + 16) = (int)newSize;
        *((sbyte*)self + newSize) = 0;
    }

    /// <summary>assign(ptr, count)</summary>
    internal static unsafe std.bn* Assign(std.bn* self, sbyte* ptr, uint count)
    {
        uint capacity = *(uint*)((nint)self + 20);
        if (count > capacity)
        {
            sbyte* buffer = (sbyte*)@new(count + 1u);
            if (buffer == null)
                ThrowBadAlloc();
            memmove(buffer, ptr, count);
            if (capacity >= 16u)
                delete((void*)*(int*)self);
            *(int*)self = (int)buffer;
            *(int*)((nint)self + 20) = (int)count;
        }
        else
        {
            memmove(Chars(self), ptr, count);
        }
        *(int*)((nint)self + 16) = (int)count;
        Chars(self)[count] = 0;
        return self;
    }

    /// <summary>assign(right, offset, count): count is cut to what is there; an offset past the size throws.</summary>
    internal static unsafe std.bn* Assign(std.bn* self, std.bn* right, uint offset, uint count)
    {
        uint size = *(uint*)((nint)right + 16);
        if (offset > size)
            throw new ArgumentOutOfRangeException(nameof(offset), "invalid string position");
        return Assign(self, Chars(right) + offset, Math.Min(count, size - offset));
    }

    /// <summary>_Tidy of the wide string (8 inline characters) held in the std.ca tree's nodes.</summary>
    internal static unsafe void Tidy(std.bo* self, bool built, uint newSize)
    {
        if (built && *(uint*)((nint)self + 20) >= 8u)
        {
            void* heap = (void*)*(int*)self;
            if (newSize != 0u)
                memmove(self, heap, newSize * 2u);
            delete(heap);
        }
        *(int*)((nint)self + 20) = 7;
        *(int*)((nint)self + 16) = (int)newSize;
        *((char*)self + newSize) = '\0';
    }

    /// <summary>
    /// std::vector's _Reserve: words 0/4/8 are first, last and end of storage. When fewer than
    /// count places are free, the elements move to a block of max(size + count, capacity * 1.5)
    /// places and the old block is freed.
    /// </summary>
    private static unsafe void Grow(void* vector, uint count, uint elementSize)
    {
        int* words = (int*)vector;
        uint size = (uint)(words[1] - words[0]) / elementSize;
        uint capacity = (uint)(words[2] - words[0]) / elementSize;
        if (capacity - size >= count)
            return;
        ulong places = Math.Max((ulong)size + count, capacity + capacity / 2ul);
        void* block = places * elementSize > uint.MaxValue ? null : @new((uint)(places * elementSize));
        if (block == null)
            ThrowBadAlloc();
        memmove(block, (void*)words[0], size * elementSize);
        delete((void*)words[0]);
        words[0] = (int)block;
        words[1] = (int)block + (int)(size * elementSize);
        words[2] = (int)block + (int)(places * elementSize);
    }

    internal static unsafe void Reserve(std.bu* self, uint count) => Grow(self, count, 4u);
    internal static unsafe void Reserve(std.gj* self, uint count) => Grow(self, count, 12u);
    internal static unsafe void Reserve(std.gk* self, uint count) => Grow(self, count, 56u);
    internal static unsafe void Reserve(std.fa* self, uint count) => Grow(self, count, 40u);
    internal static unsafe void Reserve(std.px* self, uint count) => Grow(self, count, 4u);
    internal static unsafe void Reserve(std.lf* self, uint count) => Grow(self, count, 28u);
    internal static unsafe void Reserve(std.lw* self, uint count) => Grow(self, count, 4u);
    internal static unsafe void Reserve(std.rn* self, uint count) => Grow(self, count, 64u);
    internal static unsafe void Reserve(std.sj* self, uint count) => Grow(self, count, 36u);

    /// <summary>A tree's head node: left, parent and right point to itself, black and nil.</summary>
    private static unsafe void* Head(void* node)
    {
        *(int*)node = (int)node;
        *(int*)((nint)node + 4) = (int)node;
        *(int*)((nint)node + 8) = (int)node;
        *(byte*)((nint)node + 12) = 1;
        *(byte*)((nint)node + 13) = 1;
        return node;
    }

    internal static unsafe std.cl* AllocateHead(std.cm* self) => (std.cl*)Head(AllocateNodes(1u, (std.cl*)null));
    internal static unsafe std.fk* AllocateHead(std.fh* self) => (std.fk*)Head(AllocateNodes(1u, (std.fk*)null));
    internal static unsafe std.pj* AllocateHead(std.pe* self) => (std.pj*)Head(AllocateNodes(1u, (std.pj*)null));
    internal static unsafe std.pl* AllocateHead(std.pg* self) => (std.pl*)Head(AllocateNodes(1u, (std.pl*)null));
    internal static unsafe std.rg* AllocateHead(std.rh* self) => (std.rg*)Head(AllocateNodes(1u, (std.rg*)null));

    /// <summary>
    /// The map's operator[]: finds key (ordered by Less) or inserts it as a 40-byte node from AllocateNodes
    /// with the key Text at 16 and an empty value Text at 28, and returns the value Text.
    /// </summary>
    internal static unsafe Text* FindOrInsert(std.fb* self, Text* key)
    {
        nint head = *(int*)self;
        nint parent = head;
        nint node = *(int*)(head + 4);
        bool left = true;
        while (*(byte*)(node + 13) == 0)
        {
            parent = node;
            if (Less(null, key, (Text*)(node + 16)))
            {
                left = true;
                node = *(int*)node;
            }
            else if (Less(null, (Text*)(node + 16), key))
            {
                left = false;
                node = *(int*)(node + 8);
            }
            else
            {
                return (Text*)(node + 28);
            }
        }
        nint added = (nint)AllocateNodes(1u, (std.fk*)null);
        *(int*)added = (int)head;
        *(int*)(added + 4) = (int)parent;
        *(int*)(added + 8) = (int)head;
        *(byte*)(added + 12) = 0;
        *(byte*)(added + 13) = 0;
        Initialize((Text*)(added + 16), key);
        Initialize((Text*)(added + 28));
        if (parent == head)
        {
            *(int*)head = (int)added;
            *(int*)(head + 4) = (int)added;
            *(int*)(head + 8) = (int)added;
        }
        else if (left)
        {
            *(int*)parent = (int)added;
            if (*(int*)head == parent)
                *(int*)head = (int)added;
        }
        else
        {
            *(int*)(parent + 8) = (int)added;
            if (*(int*)(head + 8) == parent)
                *(int*)(head + 8) = (int)added;
        }
        *(int*)((nint)self + 4) += 1;
        return (Text*)(added + 28);
    }

    /// <summary>uninitialized_copy of Provider_Details: copy-constructs each with Initialize, returns the end.</summary>
    internal static unsafe Provider_Details* CopyProviderDetails(Provider_Details* first, Provider_Details* last, Provider_Details* destination, std.fi* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (Provider_Details*)((nint)first + 40), destination = (Provider_Details*)((nint)destination + 40))
            Initialize(destination, first);
        return destination;
    }

    /// <summary>uninitialized_copy of Queued_Request: the Text copied, the rest as Assign does.</summary>
    internal static unsafe Queued_Request* CopyQueuedRequests(Queued_Request* first, Queued_Request* last, Queued_Request* destination, std.me* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (Queued_Request*)((nint)first + 24), destination = (Queued_Request*)((nint)destination + 24))
        {
            Initialize((Text*)destination, (Text*)first);
            *(int*)((nint)destination + 12) = *(int*)((nint)first + 12);
            *(int*)((nint)destination + 16) = *(int*)((nint)first + 16);
            *(byte*)((nint)destination + 20) = *(byte*)((nint)first + 20);
        }
        return destination;
    }

    /// <summary>A container's release: frees the block at word 0 and zeroes words 0/4/8.</summary>
    private static unsafe void ReleaseStorage(void* container)
    {
        delete((void*)*(int*)container);
        *(int*)container = 0;
        *(int*)((nint)container + 4) = 0;
        *(int*)((nint)container + 8) = 0;
    }

    internal static unsafe void Release(qd* self) => ReleaseStorage(self);
    internal static unsafe void Release(std.qf* self) => ReleaseStorage(self);
    internal static unsafe void Release(std.rp* self) => ReleaseStorage(self);
    internal static unsafe void Release(oo* self) => ReleaseStorage(self);

    /// <summary>FDO collection release: frees the item list (word 12) and zeroes the count (20).</summary>
    private static unsafe void ReleaseItems(void* collection)
    {
        delete((void*)*(int*)((nint)collection + 12));
        *(int*)((nint)collection + 12) = 0;
        *(int*)((nint)collection + 20) = 0;
    }

    internal static unsafe void Release(mm* self) => ReleaseItems(self);
    internal static unsafe void Release(mh* self) => ReleaseItems(self);
    internal static unsafe void Release(mi* self) => ReleaseItems(self);
    internal static unsafe void Release(mo* self) => ReleaseItems(self);
    internal static unsafe void Release(ml* self) => ReleaseItems(self);
    internal static unsafe void Release(mn* self) => ReleaseItems(self);
    internal static unsafe void Release(mj* self) => ReleaseItems(self);
    internal static unsafe void Release(mk* self) => ReleaseItems(self);
    internal static unsafe void Release(lt* self) => ReleaseItems(self);

    /// <summary>Crypto++ SecBlock wipe: zeroes count 4-byte words at pointer.</summary>
    internal static unsafe void Deallocate(CryptoPP_oblazo.ih* self, int pointer, uint count)
    {
        for (uint i = 0u; i < count; i++)
            ((int*)pointer)[i] = 0;
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.AlgorithmParametersBase* self)
    {
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.hk* self)
    {
    }

    internal static unsafe void Destroy(CryptoPP_oblazo.DES_EDE2.Base* self)
    {
    }
}

/*
 * Drives Module1's routines on raw blocks taken from its low heap and reads the results back by
 * byte offset, not through typed fields. The helpers at the top allocate blocks that are zeroed or
 * filled with 0xFF, and they build Text values. They also treat a list as three 32-bit words, so
 * counts and elements come from pointer arithmetic. Most tests lay out a block by hand, call
 * Module1, then assert on words at fixed offsets. Some state spans tests: the object from
 * GetServer, its queue at offset 96, current_project, and the heap's reuse of freed blocks, which
 * AssertFreed depends on.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>
/// The class is unsafe because every fixture and check works through raw pointers. Tests in one
/// xUnit class run one at a time, and that matters here because they share the server, its queue
/// and the heap.
/// </summary>
public unsafe class Module1Tests
{
    /// <summary>A zeroed block of the server's low heap.</summary>
    static T* Block<T>(uint size) where T : unmanaged
    {
        // A block from @new may be a reused one with old contents, so it is cleared byte by byte.
        // Tests that read fields they never set depend on these zeros.
        byte* block = (byte*)Module1.@new(size);
        for (uint i = 0; i < size; i++)
            block[i] = 0;
        return (T*)block;
    }

    /// <summary>A block of the server's low heap with every byte set, as a reused block may be.</summary>
    static T* Dirty<T>(uint size) where T : unmanaged
    {
        // Setting every byte to 0xFF lets a test prove that an Initialize routine writes each
        // field itself instead of inheriting zeroed memory.
        byte* block = (byte*)Module1.@new(size);
        for (uint i = 0; i < size; i++)
            block[i] = 0xFF;
        return (T*)block;
    }

    /// <summary>The block was given back: the heap hands it out again for the next block of its size.</summary>
    static void AssertFreed(nint block, uint size) => Assert.Equal(block, (nint)Module1.@new(size));

    /// <summary>
    /// A Text is 12 bytes. Initialize readies the zeroed block and SetText fills it, so the result
    /// can go anywhere the module takes a Text.
    /// </summary>
    static Text* NewText(string value)
    {
        Text* text = Module1.Initialize(Block<Text>(12));
        Module1.SetText(text, value);
        return text;
    }

    /// <summary>
    /// Reads a Text from its first two words: word 0 is the address of its UTF-16 characters and
    /// word 1 is their count. A Text whose words are zero reads back as an empty string.
    /// </summary>
    static string S(void* text) => new string((char*)*(int*)text, 0, ((int*)text)[1]);
    /// <summary>
    /// Reads a 32-bit value at a byte offset. Addresses are kept and compared as 32-bit ints
    /// throughout, which depends on every block coming from the low heap.
    /// </summary>
    static int Word(void* block, int offset) => *(int*)((nint)block + offset);
    /// <summary>
    /// A list is three words: first element, one past the last, and end of storage. Count divides
    /// the used span by the element size; for example, first 1000, last 1024 and size 12 give 2.
    /// </summary>
    static int Count(void* vector, int size) => (Word(vector, 4) - Word(vector, 0)) / size;
    /// <summary>
    /// Computes an element address from word 0. The address stays valid only until the list's
    /// storage moves.
    /// </summary>
    static void* At(void* vector, int index, int size) => (void*)(Word(vector, 0) + index * size);
    /// <summary>
    /// A released list has first, last and end all zero.
    /// </summary>
    static void AssertReleased(void* vector) => Assert.Equal(new[] { 0, 0, 0 }, new[] { Word(vector, 0), Word(vector, 4), Word(vector, 8) });

    /// <summary>A record of size bytes: a Text at 0, then an int.</summary>
    static T* Record<T>(uint size, string text, int value) where T : unmanaged
    {
        // Initialize copies a fresh Text into offset 0. The int then lands at offset 12, right
        // after the 12-byte Text, where callers read it back with Word(record, 12).
        T* record = Block<T>(size);
        Module1.Initialize((Text*)record, NewText(text));
        *(int*)((nint)record + 12) = value;
        return record;
    }

    [Fact]
    public void Texts_ListsGrowAndCopyTheirOwnEntries_AndSortOrdinally()
    {
        // Four one-letter Texts are pushed, then element 0 of the list itself. That last push
        // checks that a value taken from the list's own storage survives, even if the storage must
        // grow first.
        std.gj* list = Block<std.gj>(12);
        foreach (string word in new[] { "a", "b", "c", "d" })
            Module1.PushBack(list, NewText(word));
        Module1.PushBack(list, (Text*)At(list, 0, 12));
        // Word 8 minus word 0, divided by 12, is the capacity in elements. After five pushes it
        // must be 6, so the single Append that follows fits.
        Assert.Equal(6, (Word(list, 8) - Word(list, 0)) / 12);
        // Append is given element 4, the copied "a", so the list ends with two "a" entries after
        // the original four.
        Module1.Append(list, (Text*)At(list, 4, 12));
        Assert.Equal(new[] { "a", "b", "c", "d", "a", "a" }, new[] { 0, 1, 2, 3, 4, 5 }.Select(i => S(At(list, i, 12))));
        // Destroying the range [4, 6) clears the Text at element 4, so its character address then
        // reads 0.
        Module1.DestroyRange(list, (Text*)At(list, 4, 12), (Text*)At(list, 6, 12));
        Assert.Equal(0, Word(At(list, 4, 12), 0));
        // Destroy releases the remaining entries and the storage together.
        Module1.Destroy(list);
        AssertReleased(list);

        // Less compares ordinally by UTF-16 code. 'B' is 0x42 and 'a' is 0x61, so "B" sorts first.
        // Equal texts are not less, so the order is strict.
        Assert.True(Module1.Less(null, NewText("B"), NewText("a")));
        Assert.False(Module1.Less(null, NewText("ab"), NewText("ab")));
    }

    [Fact]
    public void ProviderLists_AppendClearAssignCopyAndDestroy()
    {
        // A 40-byte Provider_Details is filled with a Text at 0, a Text at 24 and a flag byte at
        // 36.
        Provider_Details* details = Block<Provider_Details>(40);
        Module1.Initialize((Text*)details, NewText("WFS"));
        Module1.Initialize((Text*)((nint)details + 24), NewText("http://maps"));
        *((byte*)details + 36) = 1;
        std.fa* list = Block<std.fa>(12);
        Module1.PushBack(list, details);
        // This second push takes its source from element 0 inside the list, so it is again a
        // self-referencing push.
        Module1.PushBack(list, (Provider_Details*)At(list, 0, 40));
        Assert.Equal(2, Count(list, 40));
        // Element 1 must carry both the Text at 24 and the flag byte, so the push copies fields
        // well past the first Text.
        Assert.Equal("http://maps", S((void*)((nint)At(list, 1, 40) + 24)));
        Assert.Equal(1, *((byte*)At(list, 1, 40) + 36));

        Provider_Details* assigned = Block<Provider_Details>(40);
        // Assign copies the record into a separate zeroed block, and the first Text reads back
        // unchanged.
        Module1.Assign(assigned, details);
        Assert.Equal("WFS", S(assigned));
        Provider_Details* copies = Block<Provider_Details>(80);
        // CopyProviderDetails copies [element 0, element 2) into copies and returns one past the
        // last record written: copies + 2 × 40 = copies + 80.
        Assert.Equal((nint)copies + 80, (nint)Module1.CopyProviderDetails((Provider_Details*)At(list, 0, 40), (Provider_Details*)At(list, 2, 40), copies, null));
        // Offset 64 is the second copy's Text at 24 (40 + 24).
        Assert.Equal("http://maps", S((void*)((nint)copies + 64)));
        // DestroyRange over both copies zeroes their Texts. Word 40, the second copy's first Text,
        // reads 0 afterwards.
        Module1.DestroyRange(null, copies, (Provider_Details*)((nint)copies + 80));
        Assert.Equal(0, Word(copies, 40));

        int storage = Word(list, 0);
        Module1.Clear(list);
        // Clear destroys the entries but keeps the storage: both first and last equal the old
        // first address.
        Assert.Equal(new[] { storage, storage }, new[] { Word(list, 0), Word(list, 4) });
        // The list gets one entry again, so Destroy has both an entry and storage to release.
        Module1.PushBack(list, details);
        Module1.Destroy(list);
        AssertReleased(list);
    }

    [Fact]
    public void PropertyAndPointerLists_AppendClearAndRelease()
    {
        std.gk* properties = Block<std.gk>(12);
        // Conn_Property records are 56 bytes, with the Text at 0 and the int at 12, as Record lays
        // them out.
        Module1.PushBack(properties, Record<Responses.Conn_Property>(56, "user", 7));
        Module1.PushBack(properties, (Responses.Conn_Property*)At(properties, 0, 56));
        Assert.Equal(new[] { "user", "user" }, new[] { S(At(properties, 0, 56)), S(At(properties, 1, 56)) });
        // The int at offset 12 of the pushed copy shows that fields beyond the Text are copied
        // too.
        Assert.Equal(7, Word(At(properties, 1, 56), 12));
        Module1.Destroy(properties);
        AssertReleased(properties);

        Element* element = Block<Element>(32);
        std.bu* elements = Block<std.bu>(12);
        // PushBack takes the address of a local that holds the Element pointer, and each entry is
        // 4 bytes.
        Module1.PushBack(elements, &element);
        Module1.PushBack(elements, (Element**)At(elements, 0, 4));
        Assert.Equal(new[] { (int)element, (int)element }, new[] { *(int*)At(elements, 0, 4), *(int*)At(elements, 1, 4) });
        // Clear and Destroy are called through a cast of the same block. Clear brings the count to
        // 0 and Destroy releases the storage.
        Module1.Clear((std.bt*)elements);
        Assert.Equal(0, Count(elements, 4));
        Module1.Destroy((std.bt*)elements);
        AssertReleased(elements);

        std.px* transactions = Block<std.px>(12);
        WFS_Transaction* transaction = Block<WFS_Transaction>(28);
        // The transaction list follows the same pattern: one push from a local, one from inside
        // the list, then Clear and Destroy.
        Module1.PushBack(transactions, &transaction);
        Module1.PushBack(transactions, (WFS_Transaction**)At(transactions, 0, 4));
        Assert.Equal(2, Count(transactions, 4));
        Module1.Clear(transactions);
        Assert.Equal(0, Count(transactions, 4));
        Module1.Destroy(transactions);
        AssertReleased(transactions);

        std.lw* strings = Block<std.lw>(12);
        String_Base* text = Block<String_Base>(4);
        // Three pushes of the same String_Base address, then a push of element 2 from inside the
        // list, give four equal entries.
        for (int i = 0; i < 3; i++)
            Module1.PushBack(strings, &text);
        Module1.PushBack(strings, (String_Base**)At(strings, 2, 4));
        Assert.Equal((int)text, *(int*)At(strings, 3, 4));
        String_Base** first = (String_Base**)At(strings, 0, 4);
        *(int*)At(strings, 1, 4) = 11;
        // CopyPointers copies [1, 4) down to slot 0 and returns one past the last write: first + 3
        // × 4 = first + 12. From [text, 11, text, text] it yields [11, text, text, text].
        Assert.Equal((nint)first + 12, (nint)Module1.CopyPointers((String_Base**)At(strings, 1, 4), (String_Base**)At(strings, 4, 4), first, null));
        Assert.Equal(new[] { 11, (int)text, (int)text }, new[] { *(int*)At(strings, 0, 4), *(int*)At(strings, 1, 4), *(int*)At(strings, 2, 4) });
        *(int*)At(strings, 2, 4) = 22;
        // With element 2 set to 22, the list is [11, text, 22, text]. Copying [0, 3) up to slot 1
        // overlaps, and the expected [11, 11, text, 22] needs the copy to run from the end,
        // because front to back would spread 11 into every slot. The return is slot 1 + 12 = first
        // + 16.
        Assert.Equal((nint)first + 16, (nint)Module1.CopyPointers(first, (String_Base**)At(strings, 3, 4), (String_Base**)At(strings, 1, 4), null));
        Assert.Equal(new[] { 11, 11, (int)text, 22 }, new[] { 0, 1, 2, 3 }.Select(i => *(int*)At(strings, i, 4)));
        Module1.Clear(strings);
        // Clear empties the entries and Tidy gives the storage back, leaving all three words zero.
        Module1.Tidy(strings);
        AssertReleased(strings);
    }

    [Fact]
    public void RequestRecordLists_CopyAndReleaseTheirTexts()
    {
        std.lf* attributes = Block<std.lf>(12);
        // String_Attribute records are 28 bytes, with the int at 12.
        Module1.PushBack(attributes, Record<Requests.String_Attribute>(28, "name", 3));
        Module1.PushBack(attributes, (Requests.String_Attribute*)At(attributes, 0, 28));
        Assert.Equal(3, Word(At(attributes, 1, 28), 12));
        Module1.Destroy(attributes);
        AssertReleased(attributes);

        std.rn* properties = Block<std.rn>(12);
        Module1.PushBack(properties, Record<Requests.Data_Property>(64, "height", 5));
        Module1.PushBack(properties, (Requests.Data_Property*)At(properties, 0, 64));
        Assert.Equal("height", S(At(properties, 1, 64)));
        // Destroying only [1, 2) clears element 1's Text while element 0 stays. Destroy then
        // releases the rest.
        Module1.DestroyRange(properties, (Requests.Data_Property*)At(properties, 1, 64), (Requests.Data_Property*)At(properties, 2, 64));
        Assert.Equal(0, Word(At(properties, 1, 64), 0));
        Module1.Destroy(properties);
        AssertReleased(properties);

        // Initialize must zero all nine words of a 0xFF-filled block, including the list embedded
        // in its last three words.
        Responses.Inserted_String_Details* details = Module1.Initialize(Dirty<Responses.Inserted_String_Details>(36));
        Assert.Equal(new int[9], Enumerable.Range(0, 9).Select(i => Word(details, i * 4)));
        // The embedded list starts at offset 24 and fills bytes 24 to 36.
        std.sj* inserted = (std.sj*)((nint)details + 24);
        Module1.PushBack(inserted, Record<Responses.Inserted_Attribute>(36, "id", 9));
        Module1.PushBack(inserted, (Responses.Inserted_Attribute*)At(inserted, 0, 36));
        Assert.Equal("id", S(At(inserted, 1, 36)));
        // Destroying the details releases the embedded list, so its three words read zero.
        Module1.Destroy(details);
        AssertReleased(inserted);

        std.oy* functions = Block<std.oy>(12);
        std.pu* arguments = Block<std.pu>(12);
        std.ql* geometry = Block<std.ql>(12);
        // Each of the three lists is built by hand to hold exactly one element. First is the
        // record, and last and end are both one record past it; a 52-byte Function at address A
        // gives A, A + 52, A + 52.
        void* block = Record<Function>(52, "f", 0);
        *(int*)functions = (int)block; ((int*)functions)[1] = ((int*)functions)[2] = (int)block + 52;
        block = Record<Argument>(40, "x", 0);
        *(int*)arguments = (int)block; ((int*)arguments)[1] = ((int*)arguments)[2] = (int)block + 40;
        block = Block<Requests.Geometry_Data>(16);
        *(int*)geometry = (int)block; ((int*)geometry)[1] = ((int*)geometry)[2] = (int)block + 16;
        // Tidy and Destroy must each destroy that element and release the storage, leaving three
        // zero words in every list.
        Module1.Tidy(functions);
        Module1.Tidy(arguments);
        Module1.Destroy(geometry);
        AssertReleased(functions);
        AssertReleased(arguments);
        AssertReleased(geometry);

        // Initialize of a 0xFF-filled helper must zero the Text at offset 20.
        Requests.Property_Read_Helper* helper = Module1.Initialize(Dirty<Requests.Property_Read_Helper>(32));
        Assert.Equal(new[] { 0, 0, 0 }, new[] { Word(helper, 20), Word(helper, 24), Word(helper, 28) });
        Module1.Assign((Text*)((nint)helper + 20), NewText("value"));
        // After a value is assigned, Destroy clears that Text again, so its character address
        // reads 0.
        Module1.Destroy(helper);
        Assert.Equal(0, Word(helper, 20));
    }

    /// <summary>
    /// Builds a 24-byte queued request with the model Text at 0, the task number at 12, the value 4
    /// at 16 and a flag byte of 1 at 20, so that copies can be checked field by field.
    /// </summary>
    static Queued_Request* Queued(string model, int task)
    {
        Queued_Request* request = Record<Queued_Request>(24, model, task);
        *(int*)((nint)request + 16) = 4;
        *((byte*)request + 20) = 1;
        return request;
    }

    [Fact]
    public void QueuedRequests_CopyLookUpAndRelease()
    {
        // The server's queue sits at offset 96 of the object from GetServer. Its three words are
        // written directly below, so HasTask and Clear see these records.
        std.mc* queue = (std.mc*)((nint)Module1.GetServer() + 96);
        // The block has room for three 24-byte records.
        Queued_Request* requests = Block<Queued_Request>(72);
        Module1.Assign(requests, Queued("a.model", 41));
        // The three-argument CopyQueuedRequests copies [0, 1) into record 1 and returns requests +
        // 48, one past the write. Record 1's model and task sit at offsets 24 and 36.
        Assert.Equal((nint)requests + 48, (nint)Module1.CopyQueuedRequests(requests, (Queued_Request*)((nint)requests + 24), (Queued_Request*)((nint)requests + 24)));
        Assert.Equal(new[] { "a.model", "41" }, new[] { S((void*)((nint)requests + 24)), Word(requests, 36).ToString() });
        // The four-argument overload copies the same range into record 2, at offset 48. Its model,
        // task, word 16 and flag then sit at 48, 60, 64 and 68.
        Assert.Equal((nint)requests + 72, (nint)Module1.CopyQueuedRequests(requests, (Queued_Request*)((nint)requests + 24), (Queued_Request*)((nint)requests + 48), null));
        Assert.Equal(new[] { "a.model", "41", "4", "1" }, new[] { S((void*)((nint)requests + 48)), Word(requests, 60).ToString(), Word(requests, 64).ToString(), (*((byte*)requests + 68)).ToString() });
        *(int*)queue = (int)requests;
        ((int*)queue)[1] = ((int*)queue)[2] = (int)requests + 72;

        // HasTask searches the queue by task number: all three records carry 41 and none carries
        // 42.
        Assert.True(Module1.HasTask(Module1.GetServer(), 41));
        Assert.False(Module1.HasTask(Module1.GetServer(), 42));
        // Clear destroys the records, zeroing the first record's Text, so task 41 is no longer
        // found.
        Module1.Clear(queue);
        Assert.Equal(0, Word(requests, 0));
        Assert.False(Module1.HasTask(Module1.GetServer(), 41));
        // Destroy leaves the server's queue words at zero, and later tests use the same queue.
        Module1.Destroy(queue);
        AssertReleased(queue);
    }

    [Fact]
    public void PropertySet_SettingAKeyTwiceReplacesItsValue()
    {
        Connection* connection = Block<Connection>(28);
        // GetProperties returns a set stored inside the 28-byte Connection, and Initialize
        // prepares it before any key is set.
        Property_Set* properties = Module1.Initialize(Module1.GetProperties(connection));
        Module1.SetProperty(properties, NewText("server"), NewText("one"));
        Module1.SetProperty(properties, NewText("port"), NewText("80"));
        // Setting "server" a second time replaces its value instead of adding an entry.
        Module1.SetProperty(properties, NewText("server"), NewText("two"));
        Module1.SetProperty(properties, NewText("timeout"), NewText("5"));
        // Word 4 of the set is its entry count: four calls with one repeated key leave 3.
        Assert.Equal(3, Word(properties, 4));
        // FindOrInsert finds the existing keys and returns their value Texts. "server" yields
        // "two", the later of its two values.
        Assert.Equal("two", S(Module1.FindOrInsert((std.fb*)properties, NewText("server"))));
        Assert.Equal("80", S(Module1.FindOrInsert((std.fb*)properties, NewText("port"))));
    }

    /// <summary>A root and its two children, size bytes each, with a value set by value; every free link ends at a nil head.</summary>
    static nint[] Tree(uint size, Action<nint> value)
    {
        // The head is a separate block with byte 13 set to 1, and every unused child link of the
        // nodes points at it.
        nint head = (nint)Block<byte>(size);
        *((byte*)head + 13) = 1;
        nint[] nodes = { (nint)Block<byte>(size), (nint)Block<byte>(size), (nint)Block<byte>(size) };
        foreach (nint node in nodes)
        {
            *(int*)node = *(int*)(node + 8) = (int)head;
            // The callback fills the node's payload, which starts at offset 16 for every caller
            // here.
            value(node);
        }
        *(int*)nodes[0] = (int)nodes[1];
        *(int*)(nodes[0] + 8) = (int)nodes[2];
        // nodes[0] is the root, with nodes[1] and nodes[2] linked at its words 0 and 8. Erasing
        // from nodes[0] therefore has to reach all three nodes.
        return nodes;
    }

    [Fact]
    public void MapTrees_StartWithAHeadAndFreeTheirNodes()
    {
        // Each InitializeContainer readies an 8-byte block whose word 0 becomes the address of a
        // new head node.
        foreach (nint tree in new[] { (nint)Module1.InitializeContainer(Block<std.cf>(8), null, null), (nint)Module1.InitializeContainer(Block<std.cg>(8), null), (nint)Module1.InitializeContainer(Block<std.cm>(8), null),
            (nint)Module1.InitializeContainer(Block<std.ff>(8), null, null), (nint)Module1.InitializeContainer(Block<std.pe>(8), null), (nint)Module1.InitializeContainer(Block<std.pg>(8), null),
            (nint)Module1.InitializeContainer(Block<std.rc>(8), null, null) })
        {
            int head = Word((void*)tree, 0);
            // An empty tree's head links to itself in all three words and has bytes 12 and 13 set
            // to 1.
            Assert.Equal(new[] { head, head, head, 1, 1 }, new[] { Word((void*)head, 0), Word((void*)head, 4), Word((void*)head, 8), *((byte*)head + 12), *((byte*)head + 13) });
        }

        // EraseTree must destroy each node's key Text at 16, which shows as its character address
        // reading 0 afterwards.
        nint[] nodes = Tree(28, node => Module1.Initialize((Text*)(node + 16), NewText("key")));
        Module1.EraseTree(null, (std.cl*)nodes[0]);
        Assert.All(nodes, node => Assert.Equal(0, Word((void*)node, 16)));
        nodes = Tree(32, node => Module1.Initialize((Text*)(node + 16), NewText("key")));
        Module1.EraseTree(null, (std.pl*)nodes[0]);
        Assert.All(nodes, node => Assert.Equal(0, Word((void*)node, 16)));
        // These nodes hold a heap block address at 16, with 9 at 32 and 15 at 36. Erasing them
        // must leave 0 and 7 in those two words.
        nodes = Tree(40, node => { *(int*)(node + 16) = (int)Module1.@new(32); *(int*)(node + 32) = 9; *(int*)(node + 36) = 15; });
        Module1.EraseTree(null, (std.cp*)nodes[0]);
        Assert.All(nodes, node => Assert.Equal(new[] { 0, 7 }, new[] { Word((void*)node, 32), Word((void*)node, 36) }));
        nodes = Tree(24, node => { });
        // Nodes with no payload are freed outright. The next three 24-byte requests return exactly
        // those three blocks, in any order.
        Module1.EraseTree(null, (std.ia*)nodes[0]);
        for (int i = 0; i < 3; i++)
            Assert.Contains((nint)Module1.@new(24), nodes);
        // A request for zero nodes returns null instead of a block.
        Assert.True(Module1.AllocateNodes(0, (std.cl*)null) == null);
    }

    [Fact]
    public void NodeAllocators_RefuseCountsPastTheirGuard()
    {
        // Each count must be refused with OutOfMemoryException by the allocator for that node
        // type, while a count of 2 succeeds.
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(153391690u, (std.cl*)null));
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(107374183u, (std.fk*)null));
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(178956971u, (std.ia*)null));
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(56512728u, (std.pj*)null));
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(134217728u, (std.pl*)null));
        Assert.Throws<OutOfMemoryException>(() => Module1.AllocateNodes(59652324u, (std.rg*)null));
        Assert.True(Module1.AllocateNodes(2, (std.ia*)null) != null);
    }

    static std.bn* Narrow(string value)
    {
        std.bn* text = Block<std.bn>(24);
        // The character block is zeroed one byte past the length, so the text handed to Initialize
        // is zero-terminated. Casting each char to sbyte is exact only for the ASCII text used
        // here.
        sbyte* chars = Block<sbyte>((uint)value.Length + 1);
        for (int i = 0; i < value.Length; i++)
            chars[i] = (sbyte)value[i];
        return Module1.Initialize(text, chars);
    }

    /// <summary>
    /// Word 20 below 16 means the characters sit inline in the first 16 bytes; otherwise word 0 is
    /// their address. Word 16 is the length.
    /// </summary>
    static string Narrow(std.bn* text) => new string(Word(text, 20) < 16 ? (sbyte*)text : (sbyte*)Word(text, 0), 0, Word(text, 16));

    [Fact]
    public void NarrowStrings_CopyAndMoveShortAndLong()
    {
        std.bn* small = Narrow("short");
        // "short" fits inline and the 28-character text does not, so both storage paths are
        // exercised.
        std.bn* large = Narrow("a string longer than sixteen");
        Assert.Equal(new[] { "short", "a string longer than sixteen" }, new[] { Narrow(small), Narrow(large) });
        // Initialize from another such block copies a long value intact.
        Assert.Equal("a string longer than sixteen", Narrow(Module1.Initialize(Block<std.bn>(24), large)));

        std.bn* moved = Block<std.bn>(24);
        // Moving a short value copies it and leaves the source empty.
        Module1.Move(moved, small);
        Assert.Equal(new[] { "short", "" }, new[] { Narrow(moved), Narrow(small) });
        int heap = Word(large, 0);
        Module1.Move(moved, large);
        // Moving a long value takes over its heap address: the destination's word 0 equals the
        // source's old address. The source is reset to length 0 with word 20 at 15, which the
        // reading rule treats as inline.
        Assert.Equal(new[] { heap, 0, 15 }, new[] { Word(moved, 0), Word(large, 16), Word(large, 20) });
        Assert.Equal("a string longer than sixteen", Narrow(moved));
        // Destroy leaves the same reset state, length 0 with word 20 at 15.
        Module1.Destroy(moved);
        Assert.Equal(new[] { 0, 15 }, new[] { Word(moved, 16), Word(moved, 20) });
    }

    /// <summary>A zero-terminated UTF-16 string in the low heap.</summary>
    static char* Wide(string value) => (char*)Word(NewText(value), 0);

    [Fact]
    public void WideBuffer_KeepsShortStringsInlineAndLongOnesOnTheHeap()
    {
        // The 2056-byte buffer has 2048 bytes of inline characters, the heap address at 2048 and
        // the length at 2052.
        Wide_Buffer* buffer = Block<Wide_Buffer>(2056);
        Module1.InitializeWideBuffer(buffer, Wide("inline"));
        // Six characters stay inline, so the heap address is 0.
        Assert.Equal(new[] { 6, 0 }, new[] { Word(buffer, 2052), Word(buffer, 2048) });
        Assert.Equal("inline", new string((char*)buffer));

        string longText = new string('w', 1024);
        // 1024 characters plus a terminator need 2050 bytes, more than the 2048 inline bytes, so
        // the text goes to the heap.
        Module1.InitializeWideBuffer(buffer, Wide(longText));
        Assert.Equal(1024, Word(buffer, 2052));
        Assert.Equal(longText, new string((char*)Word(buffer, 2048)));
        Module1.Destroy(buffer);
        // Destroy frees the heap copy. This shows because the next 2050-byte request, the 1025
        // UTF-16 units the long text needed, returns that same address.
        AssertFreed(Word(buffer, 2048), 2050);
    }

    [Fact]
    public void AttributeMappings_SetElementsCopyAndDefault()
    {
        // The same 56-byte block is cast to each mapping type in turn, so the same offsets are
        // checked across all of them.
        Base_Mapping* mapping = Block<Base_Mapping>(56);
        Element* element = Block<Element>(32);
        Assert.True(Module1.GetAttributes((Attribute_Mapping*)mapping) == null);
        Module1.SetElement(mapping, element);
        // After SetElement, GetAttributes yields the element's address plus 24.
        Assert.Equal((nint)element + 24, (nint)Module1.GetAttributes((Attribute_Mapping*)mapping));
        *(int*)((nint)mapping + 52) = 9;
        // Word 52 is set to 9 before each SetElement so that the reset to 0 is visible.
        Module1.SetElement((Vertex_Attribute_Mapping*)mapping, element);
        Assert.Equal(0, Word(mapping, 52));
        *(int*)((nint)mapping + 52) = 9;
        // The segment mapping, given a null element, clears both word 52 and word 4.
        Module1.SetElement((Segment_Attribute_Mapping*)mapping, null);
        Assert.Equal(new[] { 0, 0 }, new[] { Word(mapping, 52), Word(mapping, 4) });

        Module1.Initialize((Text*)((nint)mapping + 8), NewText("layer"));
        Module1.Initialize((Text*)((nint)mapping + 36), NewText("z"));
        *((byte*)mapping + 32) = 1;
        Base_Mapping* copy = Block<Base_Mapping>(56);
        // CopyTo must copy the Texts at 8 and 36 and the byte at 32. The Text at 20 was never set
        // and copies as empty.
        Module1.CopyTo(mapping, copy);
        Assert.Equal(new[] { "layer", "", "z", "1" }, new[] { S((void*)((nint)copy + 8)), S((void*)((nint)copy + 20)), S((void*)((nint)copy + 36)), (*((byte*)copy + 32)).ToString() });

        // GetMappingType is called with null, so its answer depends only on the pointer's type.
        Assert.Equal(new[] { Attribute_Mapping_Type.Attribute, Attribute_Mapping_Type.Property, Attribute_Mapping_Type.Vertex, Attribute_Mapping_Type.Segment },
            new[] { Module1.GetMappingType((Attribute_Mapping*)null), Module1.GetMappingType((Property_Mapping*)null), Module1.GetMappingType((Vertex_Attribute_Mapping*)null), Module1.GetMappingType((Segment_Attribute_Mapping*)null) });
        // dan returns Not_Supported and dag returns false. Parse succeeds for a non-null node and
        // fails for null.
        Assert.Equal(Attribute_Mapping_Status.Not_Supported, Module1.dan(mapping, (Text*)null));
        Assert.False(Module1.dag(mapping));
        Assert.True(Module1.Parse((Property_Mapping*)mapping, (TD.TiXmlNode*)element));
        Assert.False(Module1.Parse((Property_Mapping*)mapping, null));
    }

    [Fact]
    public void Logs_WriteLinesAndIndentedFilesToStandardOutput()
    {
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, new[] { "one", "two" });
        var output = new StringWriter();
        TextWriter previous = Console.Out;
        // Console output is captured in a StringWriter, because the log routines write to standard
        // output.
        Console.SetOut(output);
        try
        {
            // fixed pins each string and passes its zero-terminated characters.
            fixed (char* line = "message")
                Module1.message_log_add_line(line);
            fixed (char* name = file)
            {
                // The second argument is an indent width: 2 puts two spaces before each file line,
                // and 0 adds none.
                Module1.message_log_add_file(name, 2);
                Module1.error_log_add_file(name, 0);
            }
            fixed (char* line = "error")
                Module1.error_log_add_line(line);
            // Destroy is called with null for both log message types. The exact output check below
            // shows these calls write nothing.
            Module1.Destroy((Message_Log_Messages*)null);
            Module1.Destroy((Error_Log_Messages*)null);
        }
        finally
        {
            // Console.Out is restored and the temp file deleted even when a call or assertion
            // fails, so other tests keep the real console.
            Console.SetOut(previous);
            File.Delete(file);
        }
        // Carriage returns are stripped so the expected text matches under either line-ending
        // convention.
        Assert.Equal("message\n  one\n  two\none\ntwo\nerror\n", output.ToString().Replace("\r", ""));
    }

    [Fact]
    public void Connections_ReportTheirSupportAndRefuseFilters()
    {
        WFS_Connection* wfs = Block<WFS_Connection>(140);
        WMS_Connection* wms = Block<WMS_Connection>(64);
        // Zeroed WFS and WMS blocks are enough here, since the support checks answer without any
        // connection data being set.
        Assert.Equal(new[] { true, true, true, false }, new[] { Module1.SupportsQueries(wfs), Module1.SupportsFilters(wfs), Module1.SupportsTransactions(wfs), Module1.SupportsRasters(wfs) });
        Assert.Equal(new[] { false, true, false }, new[] { Module1.SupportsQueries(wms), Module1.SupportsRasters(wms), Module1.SupportsTransactions(wms) });
        Module1.Close(wfs);
        Module1.Close(wms);
        // Close on these unopened blocks leaves GetState reporting Connected.
        Assert.Equal(Connection_State.Connected, Module1.GetState(wfs));
        Assert.Equal(Connection_State.Connected, Module1.GetState(wms));
        // GetDocument returns an address inside the connection, at offset 28.
        Assert.Equal((nint)wms + 28, (nint)Module1.GetDocument(wms));

        Text* error = NewText("");
        // An empty filter parses as true. The non-empty filter is refused, and the error Text
        // mentions that it is not evaluated.
        Assert.True(Module1.ParseFilter(wfs, NewText(""), error, null, null, null));
        Assert.False(Module1.ParseFilter(wfs, NewText("<Filter/>"), error, null, null, null));
        Assert.Contains("not evaluated", S(error));

        FDO_Connection* fdo = Block<FDO_Connection>(36);
        *(int*)((nint)fdo + 28) = 1234;
        // dhq sets the byte at 32 to 1, and dht then reports false.
        Module1.dhq(fdo);
        Assert.Equal(1, *((byte*)fdo + 32));
        Assert.False(Module1.dht(fdo));
        // GetFdoConnection returns word 28 as it was written.
        Assert.Equal(1234, (nint)Module1.GetFdoConnection(fdo));
    }

    [Fact]
    public void Requests_TypesResponsesAndTransactions()
    {
        // Each GetRequestType is called with null, so the name depends only on the pointer type.
        // The results are compared as strings.
        Assert.Equal(new[] { "Aggregates", "Capabilities", "CreateFeature", "CreateSchema", "DeleteFeature", "DeleteFromFeature", "DeleteSchema", "SelectFeature", "InsertIntoFeature", "DescribeFeatureType" },
            new[] { Module1.GetRequestType((Requests.Aggregates_Request*)null), Module1.GetRequestType((Requests.Capabilities_Request*)null), Module1.GetRequestType((Requests.Create_Feature_Request*)null),
                Module1.GetRequestType((Requests.Create_Schema_Request*)null), Module1.GetRequestType((Requests.Delete_Feature_Request*)null), Module1.GetRequestType((Requests.Delete_From_Feature_Request*)null),
                Module1.GetRequestType((Requests.Delete_Schema_Request*)null), Module1.GetRequestType((Requests.Feature_Request*)null), Module1.GetRequestType((Requests.Insert_Into_Feature_Request*)null),
                Module1.GetRequestType((Requests.Property_Request*)null) }.Select(t => t.ToString()));
        // Parse for capabilities and property requests, and Validate, all succeed with null
        // arguments.
        Assert.True(Module1.Parse((Requests.Capabilities_Request*)null, null) && Module1.Parse((Requests.Property_Request*)null, null) && Module1.Validate(null));

        byte* dirty = Dirty<byte>(36);
        Module1.delete(dirty);
        // The 0xFF-filled 36-byte block is freed first, so CreateResponse gets that same block
        // from the heap. This proves CreateResponse zeroes all nine words itself.
        Responses.Response* response = Module1.CreateResponse(null);
        Assert.True(response == dirty);
        Assert.Equal(new int[9], Enumerable.Range(0, 9).Select(i => Word(response, i * 4)));

        WFS_Transaction* transaction = Block<WFS_Transaction>(28);
        // The item and class definition are plain marker addresses. Initialize stores the class at
        // word 16, the item at word 20 and the two flags at bytes 24 and 25.
        Module1.Initialize(transaction, (Requests.Feature_Item*)16, (FdoClassDefinition*)32, true, false);
        // SetFeatureClass fills the Text at offset 4.
        Module1.SetFeatureClass(transaction, NewText("roads"));
        Assert.Equal(new[] { "16", "32", "True", "False", "roads" }, new[] { Word(transaction, 20).ToString(), Word(transaction, 16).ToString(), (*(bool*)((nint)transaction + 24)).ToString(), (*(bool*)((nint)transaction + 25)).ToString(), S((void*)((nint)transaction + 4)) });
        WFS_Transaction_Handler* handler = Block<WFS_Transaction_Handler>(12);
        *(int*)handler = 5;
        // Initialize resets the handler's first word from 5 to 0.
        Assert.Equal(0, Word(Module1.Initialize(handler), 0));

        Requests.Feature_Item* item = Block<Requests.Feature_Item>(12);
        String_Base* text = null;
        // The Feature_Item block gets one null String_Base entry pushed through a list cast, so
        // Destroy has storage to release.
        Module1.PushBack((std.lw*)item, &text);
        Module1.Destroy(item);
        AssertReleased(item);
        Requests.Auto_Delete_Model* model = Block<Requests.Auto_Delete_Model>(4);
        *(int*)model = (int)Module1.@new(16);
        // Auto_Delete_Model owns the 16-byte block at its first word. After Destroy, the next
        // 16-byte request returns that same address.
        Module1.Destroy(model);
        AssertFreed(*(int*)model, 16);
    }

    [Fact]
    public void Server_SetsTheModelAndRunsItsExitHandlers()
    {
        FDOServer* server = Module1.GetServer();
        // GetServer returns the same object on every call, so state written here is seen by other
        // tests.
        Assert.True(server == Module1.GetServer());
        // Word 144, which is the queue at 96 plus 48, holds the server's own address.
        Assert.Equal((int)server, Word(server, 96 + 48));
        // SetModel returns a response and stores the model name in current_project, whose word 12
        // reads 0.
        Responses.Response* response = Module1.SetModel(server, NewText("site.model"));
        Assert.True(response != null);
        Assert.Equal(new[] { "site.model", "0" }, new[] { S(Module1.current_project), Word(Module1.current_project, 12).ToString() });

        // ProcessExit's delegate is read through AppDomain's non-public field, so registered
        // handlers can be run directly and the original list restored afterwards.
        var exit = typeof(AppDomain).GetField("ProcessExit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Delegate before = (Delegate)exit.GetValue(AppDomain.CurrentDomain);
        Module1.RegisterExitHandler();
        Delegate[] handlers = ((Delegate)exit.GetValue(AppDomain.CurrentDomain)).GetInvocationList();
        // The handler that RegisterExitHandler adds is the last one in the invocation list.
        // Running it clears current_project's Text.
        handlers[handlers.Length - 1].DynamicInvoke(null, EventArgs.Empty);
        Assert.Equal(0, Word(Module1.current_project, 0));

        std.mc* queue = (std.mc*)((nint)server + 96);
        // The queue is given one queued request so that the server exit handler has something to
        // release.
        Queued_Request* queued = Queued("b.model", 3);
        *(int*)queue = (int)queued;
        ((int*)queue)[1] = ((int*)queue)[2] = (int)queued + 24;
        Module1.RegisterServerExitHandler();
        handlers = ((Delegate)exit.GetValue(AppDomain.CurrentDomain)).GetInvocationList();
        // Running the newest handler releases the queue.
        handlers[handlers.Length - 1].DynamicInvoke(null, EventArgs.Empty);
        AssertReleased(queue);
        // Restoring the saved delegate removes both added handlers.
        exit.SetValue(AppDomain.CurrentDomain, before);
    }

    [Fact]
    public void LocksAndErrors_MapSetUpFailuresAndThrow()
    {
        // Initialize of a usable 32-byte lock returns 0. At address -8 it returns the failure code
        // instead of throwing.
        Assert.Equal(0, Module1.Initialize(Block<CCriticalSection>(32)));
        Assert.Equal(unchecked((int)0x80070057), Module1.Initialize((CCriticalSection*)(-8)));
        // AtlThrow turns one code into OutOfMemoryException. The other code tried here becomes a
        // COMException carrying that code as its ErrorCode.
        Assert.Throws<OutOfMemoryException>(() => Module1.AtlThrow(-2147024882));
        Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.AtlThrow(unchecked((int)0x80004005))).ErrorCode);
        CSingleLock* singleLock = Block<CSingleLock>(12);
        *(int*)((nint)singleLock + 8) = 1;
        // Destroy resets word 8 of the single lock from 1 to 0.
        Module1.Destroy(singleLock);
        Assert.Equal(0, Word(singleLock, 8));
    }

    [Fact]
    public void GeometryCollectionsAndCryptoObjects_ReleaseWhatTheyHold()
    {
        // Each collection block holds an 8-byte heap block address at 12 and a count of 2 at 20.
        nint Collection()
        {
            nint collection = (nint)Block<byte>(24);
            *(int*)(collection + 12) = (int)Module1.@new(8);
            *(int*)(collection + 20) = 2;
            return collection;
        }
        nint[] collections = new nint[9];
        for (int i = 0; i < 9; i++)
            collections[i] = Collection();
        // The counts are combined with bitwise AND, so the one assert passes only if that AND
        // comes to exactly 2.
        Assert.Equal(2, Module1.GetCount((mm*)collections[0]) & Module1.GetCount((mh*)collections[1]) & Module1.GetCount((mi*)collections[2]) & Module1.GetCount((mo*)collections[3])
            & Module1.GetCount((ml*)collections[4]) & Module1.GetCount((mn*)collections[5]) & Module1.GetCount((mj*)collections[6]) & Module1.GetCount((mk*)collections[7]) & Module1.GetCount((lt*)collections[8]));
        // Each type-specific Destroy must clear both the block address at 12 and the count at 20,
        // and the loop below checks the two together with bitwise OR.
        Module1.Destroy((FdoCurveStringCollection*)collections[0]);
        Module1.Destroy((FdoLineStringCollection*)collections[1]);
        Module1.Destroy((FdoPointCollection*)collections[2]);
        Module1.Destroy((FdoCurvePolygonCollection*)collections[3]);
        Module1.Destroy((FdoPolygonCollection*)collections[4]);
        Module1.Destroy((FdoRingCollection*)collections[5]);
        Module1.Destroy((FdoLinearRingCollection*)collections[6]);
        Module1.Destroy((FdoCurveSegmentCollection*)collections[7]);
        Module1.Destroy((FdoDirectPositionCollection*)collections[8]);
        foreach (nint collection in collections)
            Assert.Equal(0, *(int*)(collection + 12) | *(int*)(collection + 20));

        // The DES object holds the address of a two-word key at 140 and the value 2 at 136.
        CryptoPP_oblazo.RawDES* des = Block<CryptoPP_oblazo.RawDES>(144);
        int* key = Block<int>(8);
        key[0] = key[1] = 77;
        *(int*)((nint)des + 140) = (int)key;
        *(int*)((nint)des + 136) = 2;
        Module1.Destroy(des);
        // Destroy overwrites both key words with zero, so the two 77s are gone.
        Assert.Equal(0, key[0] | key[1]);
    }
}

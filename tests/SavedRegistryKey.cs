using System;
using System.Linq;
using Microsoft.Win32;

/// <summary>
/// Keeps a registry key, with its values and subkeys, as it was when made, and puts it back on Dispose:
/// a test leaves the keys it touches as it found them (gone, if they were not there).
/// </summary>
public sealed class SavedRegistryKey : IDisposable
{
    readonly RegistryKey _root;
    readonly string _path;
    readonly Node _saved;

    sealed class Node
    {
        public (string Name, object Value, RegistryValueKind Kind)[] Values;
        public (string Name, Node Node)[] Keys;
    }

    public SavedRegistryKey(RegistryKey root, string path)
    {
        _root = root;
        _path = path;
        using (var key = root.OpenSubKey(path))
            _saved = key == null ? null : Save(key);
    }

    static Node Save(RegistryKey key) => new Node
    {
        Values = key.GetValueNames().Select(n => (n, key.GetValue(n, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(n))).ToArray(),
        Keys = key.GetSubKeyNames().Select(n => { using (var sub = key.OpenSubKey(n)) return (n, Save(sub)); }).ToArray(),
    };

    static void Restore(RegistryKey key, Node node)
    {
        foreach (var value in node.Values)
            key.SetValue(value.Name, value.Value, value.Kind);
        foreach (var sub in node.Keys)
            using (var created = key.CreateSubKey(sub.Name))
                Restore(created, sub.Node);
    }

    public void Dispose()
    {
        _root.DeleteSubKeyTree(_path, false);
        if (_saved != null)
            using (var key = _root.CreateSubKey(_path))
                Restore(key, _saved);
    }
}

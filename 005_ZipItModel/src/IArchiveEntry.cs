/*
 * Describes a read-only view of one archive entry: name parts, folder and encryption flags,
 * modification date and size.
 */
using System;

namespace ZipItModel
{
    public interface IArchiveEntry
    {
        string Name { get; }
        string FullPath { get; }
        string Path { get; }
        string Extension { get; }
        bool IsFolder { get; }
        bool IsEncrypted { get; }
        DateTime ModDate { get; }
        long Size { get; }
    }
}

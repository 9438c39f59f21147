/*
 * Plain holder pairing a file path with an unsigned 64-bit size.
 */
using System;
using System.IO;

namespace ZalroDex
{
    public class MediaChunk
    {
        public string Path { get; set; }
        public UInt64 Size { get; set; }
    }
}

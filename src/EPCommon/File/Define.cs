/*
 * Declares fixed-layout types for a data file format: a constant Max_Step of 256, a single or
 * multi file kind, and two structs whose marshaling attributes fix their unmanaged field sizes.
 * StepInfo mixes 8-byte and 4-byte integers with a 1024-byte name buffer, while WaferData is
 * fourteen fixed text arrays packed without gaps.
 */
using System;
using System.Runtime.InteropServices;

namespace EPCommon.File
{
    public enum FileConst
    {
        Max_Step = 256,
    }

    /// <summary>
    /// 文件类型
    /// </summary>
    public enum FileType
    {
        Single = 0,
        Multi = 1,
    }

    /// <summary>
    /// Without an explicit StructLayout Pack, marshaling uses default alignment, so padding can
    /// follow the 4-byte DataCount before the 8-byte EndTicket, unlike the Pack = 1 WaferData
    /// below.
    /// </summary>
    public struct StepInfo
    {
        [MarshalAs(UnmanagedType.I8)]
        public long Ticket;

        [MarshalAs(UnmanagedType.I8)]
        public long Index;

        [MarshalAs(UnmanagedType.I8)]
        public long Offset;

        [MarshalAs(UnmanagedType.I4)]
        public Int32 DataCount;

        [MarshalAs(UnmanagedType.I8)]
        public long EndTicket;

        /// <summary>
        /// Inline fixed buffer: when marshaled, the array must have exactly 1024 elements, or
        /// marshaling fails.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] Name;
    }

    /// <summary>
    /// Pack = 1 removes padding, so the record is the fourteen 128-element arrays back to back in
    /// declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaferData
    {
        /// <summary>
        /// Each ByValArray field must hold exactly 128 elements when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] WaferID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Recipe;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] LotName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Cassette;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Slot;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] ToolID;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] WorkFlow;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Custom1;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Custom2;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Custom3;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Custom4;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Custom5;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Date;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public char[] Time;
    }
}

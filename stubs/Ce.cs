// Stand-in for CE, the program that starts the player and steers it, which is not to be had here.
// Mono's named semaphores do not reach another process, so this CE runs the player inside its own
// process, in an AppDomain whose base is the player's folder. It speaks the player's protocol: it
// waits on "WriteMap", writes the command into the mapping "shareMemory" (byte 0: 1 steps back,
// 2 steps forward; then a zero byte) and releases "ReadMap". A line "prev" or "next" on standard
// input sends one command. Usage: ce.exe SwfScrollPlayer.exe config.json
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CE
{
    public static class Ce
    {
        [DllImport("Kernel32.dll")]
        static extern IntPtr CreateFileMapping(IntPtr hFile, uint lpAttributes, uint flProtect,
            uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);
        [DllImport("Kernel32.dll")]
        static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess,
            uint dwFileOffsetHight, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        static readonly Semaphore Write = new Semaphore(1, 1, "WriteMap");
        static readonly Semaphore Read = new Semaphore(0, 1, "ReadMap");
        static readonly IntPtr View = MapViewOfFile(CreateFileMapping(new IntPtr(-1), 0, 0x0004, 0, 1024, "shareMemory"), 0x0002, 0, 0, 0);

        /// <summary>
        /// Sends 1 (previous) or 2 (next); false when the player has not taken the last command within 5 s.
        /// </summary>
        public static bool Send(byte command)
        {
            if (!Write.WaitOne(5000))
            {
                return false;
            }
            Marshal.Copy(new byte[] { command, 0 }, 0, View, 2);
            Read.Release();
            return true;
        }

        static int Main(string[] args)
        {
            Thread input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if ((line == "prev" || line == "next") && !Send(line == "prev" ? (byte)1 : (byte)2))
                    {
                        Console.Error.WriteLine("CE: the player has not taken the last command");
                    }
                }
            });
            input.IsBackground = true;
            input.Start();
            string player = Path.GetFullPath(args[0]);
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(player) };
            return AppDomain.CreateDomain("player", null, setup).ExecuteAssembly(player, args.Skip(1).ToArray());
        }
    }
}

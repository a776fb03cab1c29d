using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using braroRia.Lib.Programmation.Bootloader;
using Xunit;

namespace braroRia.Tests
{
    /// <summary>
    /// The serial cable (a socat pseudo-terminal pair) with the board stand-in on its far end.
    /// The test run needs LD_PRELOAD set to stubs/bin/libmodemlines.so, as the README's command does.
    /// </summary>
    public class BoardFixture : IDisposable
    {
        public const string ProgramPort = "/dev/ttyUSB92";
        public const string BoardPort = "/dev/ttyUSB93";
        public const string VersionBL = "1.02";
        public const string VersionBoard = "E_200967_A";

        Process socat, board;

        public BoardFixture()
        {
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + ProgramPort + " pty,raw,echo=0,link=" + BoardPort) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(ProgramPort) && File.Exists(BoardPort)); i++)
                Thread.Sleep(50);
            Start();
        }

        /// <summary>Powers the board on, its flash erased.</summary>
        public void Start(string versionBL = VersionBL)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BoardStub.exe") + " " + BoardPort + " " + versionBL + " " + VersionBoard);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            board = Process.Start(psi);
            // Its first line comes once the port is open.
            ManualResetEvent ready = new ManualResetEvent(false);
            board.OutputDataReceived += (s, e) => ready.Set();
            board.BeginOutputReadLine();
            ready.WaitOne(10000);
        }

        /// <summary>Powers the board off; the cable stays, with nobody on its far end.</summary>
        public void Stop()
        {
            board.Kill();
            board.WaitForExit();
        }

        /// <summary>A manager on the program's side of the cable, as MainForm sets it up.</summary>
        public BootLoaderMenuManager Manager()
        {
            BootLoaderMenuManager blmm = new BootLoaderMenuManager();
            blmm.Sp = YModemConfig.initPort(ProgramPort);
            return blmm;
        }

        /// <summary>Stops the watcher thread and waits until it has closed the port.</summary>
        public static void StopWatcher(BootLoaderMenuManager blmm)
        {
            blmm.Started = false;
            for (int i = 0; i < 100 && blmm.Sp != null && blmm.Sp.IsOpen; i++)
                Thread.Sleep(50);
        }

        /// <summary>DetectBL on a new port, once what the board sent before is read away.</summary>
        public static bool DetectsBootloader(BootLoaderMenuManager blmm)
        {
            blmm.Sp = YModemConfig.initPort(ProgramPort);
            blmm.Sp.Open();
            Thread.Sleep(100);
            blmm.Sp.DiscardInBuffer();
            bool detected = blmm.DetectBL();
            blmm.Sp.Close();
            return detected;
        }

        public static string TempFile(string name, int size)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        public void Dispose()
        {
            Stop();
            socat.Kill();
            socat.WaitForExit();
            File.Delete(ProgramPort);
            File.Delete(BoardPort);
        }
    }

    [CollectionDefinition("Board")]
    public class BoardCollection : ICollectionFixture<BoardFixture>
    {
    }
}

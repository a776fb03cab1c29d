/*
 * Drives a bootloader menu over a serial line. A background watcher thread, started by setting
 * Started, keeps listening for the bootloader's 'M' prompt, refreshes the version strings and
 * raises OnActivity. The public methods send one-byte menu commands, some followed by address and
 * length text, and pass the file stream to YModem_Manager. The watcher and the callers share the
 * port through three flags: a caller sets _transfertPending and freeze_event, spins until the
 * watcher answers by setting _ActivityHolded, and then owns the port until it clears
 * _transfertPending. The download and upload methods return false on a missing port or argument,
 * on a failed detection where they check for one, on an exception, or on an aborted YModem
 * transfer.
 */
using System;
using braroRia.Lib.Communication.ezSerialPort;
using System.IO;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

namespace braroRia.Lib.Programmation.Bootloader
{
    public class BootLoaderMenuManager
    {
        /// <summary>
        /// Port shared by the watcher thread and every command method; the setter also passes it to
        /// Ymm, so YModem frames use the same link.
        /// </summary>
        private SafeSerialPort _sp;
        public SafeSerialPort Sp
        {
            get { return _sp; }
            // Assignments are ignored while Started is true, so a running watcher never has its
            // port swapped; this also applies to the Sp = null lines in the catch blocks.
            set
            {
                if (!this.Started)
                {
                    this._sp = value;
                    this.Ymm.sp = this._sp;
                }
            }

        }
        private string _versionBL = "";
        public string VersionBL
        {
            get { return _versionBL; }
            protected set
            {
                // OnActivity fires only on a real change, so reading the same version again on
                // each keep-alive pass raises no event.
                if (_versionBL != value)
                {
                    _versionBL = value;
                    CallOnActivityEvent();
                }
            }
        }
        private string _versionBoard = "";
        public string VersionBoard
        {
            get { return _versionBoard; }
            protected set
            {
                // Same change-only rule as VersionBL.
                if (_versionBoard != value)
                {
                    _versionBoard = value;
                    CallOnActivityEvent();
                }
            }
        }
        /// <summary>
        /// Detection of a bootloader at the other end of the wire
        /// </summary>
        public bool BLDetected;
        /// <summary>
        /// _transfertPending = true if a file tranfer (YModem on goind
        /// </summary>
        private bool _transfertPending;

        /// <summary>
        /// True if we don't want to listen boot loader
        /// </summary>
        private bool _ActivityHolded;
        /// <summary>
        /// Seconds DetectBL listens for the prompt byte before it gives up and sends the cancel
        /// bytes.
        /// </summary>
        private int TimeOut_BLDetection_s = 2;

        private YModem_Manager _ymm;
        public YModem_Manager Ymm
        {
            get { return _ymm; }
            protected set { _ymm = value; }
        }
        /// <summary>
        /// Threaded Activity
        /// </summary>
        private Thread t_activity;
        /// <summary>
        /// Keep or not alive the com link
        /// </summary>
        public bool KeepAlive;
        /// <summary>
        /// Is Active ?
        /// </summary>
        private volatile bool _started;
        /// <summary>
        /// Setting true without a port leaves the flag false. Otherwise it releases the hold and
        /// starts a new watcher thread. Setting false only clears the flag; the watcher sees this
        /// at the top of its next pass, after any DetectBL or version read already under way.
        /// </summary>
        public bool Started
        {
            get { return _started; }
            set
            {
                if (_started != value)
                {
                    if (value)
                    {
                        if (Sp == null)
                        {
                            _started = false;
                            return;
                        }
                        // The hold is cleared before the thread starts, so a transfer called
                        // straight after Start waits until the watcher's loop acknowledges it.
                        _ActivityHolded = false;
                        _started = true;
                        t_activity = new Thread(new ThreadStart(Thread_Checkactivity));
                        t_activity.Start();
                    }
                    else
                        _started = value;
                }
            }
        }

        /// <summary>
        /// called each time there's news;
        /// </summary>
        public event EventHandler OnActivity;
        /// <summary>
        /// Raised by a transfer method only while it waits for the hold, so neither the watcher nor
        /// a version setter fires OnActivity during the handover.
        /// </summary>
        private bool freeze_event = false;

        public BootLoaderMenuManager()
        {
            BLDetected = false;
            KeepAlive = false;
            // Started is already false here, so its setter does nothing; the hold is set
            // explicitly so that transfers made before any Start do not spin.
            Started = false;
            _ActivityHolded = true;
            _transfertPending = false;
            Ymm = new YModem_Manager();
        }
        /// <summary>
        /// Call Event if one subscriber.
        /// </summary>
        private void CallOnActivityEvent()
        {
            // Returns silently while a caller is waiting for the port to be handed over.
            if (freeze_event)
                return;

            EventHandler eh = OnActivity;
            if (eh != null)
            {
                // Raised on whichever thread changed the value, often the watcher thread, so UI
                // handlers must marshal to the UI thread. The port is left alone meanwhile, so a
                // transfer waiting on the UI thread goes ahead instead of blocking that marshalling.
                bool holded = _ActivityHolded;
                // The hold is raised for the duration of the handlers and then restored to its
                // earlier value.
                _ActivityHolded = true;
                eh(this, null);
                _ActivityHolded = holded;
            }
        }
        /// <summary>
        /// To Listen and detect a bootLoader
        /// </summary>
        /// <returns></returns>
        public bool DetectBL()
        {
            // Records whether this call opened the port, so finally closes only a port it opened
            // and leaves a caller's open port alone.
            bool IWasClosed = false;
            if (Sp == null)
                return false;
            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                BLDetected = false;
                DateTime start = DateTime.Now;
                // Polls every 10 ms, and every byte other than 'M' is read and dropped. For
                // example, "xyM" arriving within 2 s returns true after three reads; silence for 2
                // s returns false.
                while (!BLDetected && ((DateTime.Now - start).TotalSeconds < TimeOut_BLDetection_s))
                {
                    if (Sp.BytesToRead > 0)
                    {
                        byte b = (byte)Sp.ReadByte();
                        if (b == 'M')
                            BLDetected = true;
                    }
                    else
                        Thread.Sleep(10);
                }
                // Two CAN bytes are the YModem cancel sequence. The pair is written twice, so four
                // bytes go out whenever no prompt was seen.
                if (!BLDetected)
                {
                    byte[] buff = new byte[2];
                    buff[0] = (byte)ControlChar.CAN;
                    buff[1] = (byte)ControlChar.CAN;
                    Sp.Write(buff, 0, 2);
                    Sp.Write(buff, 0, 2);
                }


            }
            catch (Exception ex)
            {
                // Runs on whichever thread called, including the watcher.
                MessageBox.Show(ex.Message);
                BLDetected = false;
                Sp = null;
            }
            finally
            {
                if (IWasClosed && Sp != null)
                    Sp.Close();
            }
            return BLDetected;
        }
        /// <summary>
        /// Downloads from a reader the caller opened. _br is closed here only once DownloadFile
        /// returns; on an early return or an exception it stays with the caller.
        /// </summary>
        public bool ManageParametricDownload(BinaryReader _br, string startAddress, string eraseLength)
        {
            bool IWasClosed = false;
            bool success = true;
            if (Sp == null)
                return false;
            if (_br == null)
                return false;

            // Handover: mark a transfer pending, mute events, then wait until the watcher's next
            // pass sets _ActivityHolded before touching the port.
            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;

            try
            {
                long fLen = _br.BaseStream.Length;
                // The address must be 1 to 8 characters and is sent as text after a "0x" prefix;
                // the characters are not checked as digits.
                if ((startAddress == String.Empty) || (startAddress.Length > 8))
                    return false;
                startAddress = "0x" + startAddress;
                if (eraseLength.Length > 8)
                    return false;
                // An empty erase length is sent as "0".
                if (eraseLength == String.Empty)
                    eraseLength = "0";

                // Frame: command byte, address text, NUL, length text, NUL. For example,
                // startAddress "8000000" becomes "0x8000000" (9 chars) and eraseLength "" becomes
                // "0" (1 char), so j = 9 + 1 + 3 = 13 bytes.
                int i, j = startAddress.Length + eraseLength.Length + 3;
                byte[] buff = new byte[j];
                i = 0;
                buff[i++] = (byte)BLMenuCommandChar.ParamDownloadFile;
                foreach (char c in startAddress.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;
                foreach (char c in eraseLength.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;

                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                // DetectBL uses up the 'M' prompt before the command goes out.
                if (!DetectBL())
                    return false;
                {
                    // Flush Rx Buffer before writing request
                    DateTime start = DateTime.Now;
                    // Drains incoming bytes for a full 5 s, polling without a sleep, so stale menu
                    // text is not read as a YModem reply.
                    while ((DateTime.Now - start).TotalSeconds < 5)
                    {
                        if (Sp.BytesToRead > 0)
                            Sp.ReadByte();
                    }

                    Sp.Write(buff, 0, j);

                    // Gives the target 100 ms after the request before YModem starts.
                    Thread.Sleep(100);

                    // "Final" is the name YModem_Manager receives for this transfer.
                    Ymm.DownloadFile(_br, "Final");
                    _br.Close();

                    // Flush Rx Buffer After writing request
                    {
                        DateTime start2 = DateTime.Now;
                        // Same 5 s drain after the transfer.
                        while ((DateTime.Now - start2).TotalSeconds < 5)
                        {
                            if (Sp.BytesToRead > 0)
                                Sp.ReadByte();
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                success = false;
                Sp = null;
            }
            finally
            {
                if (IWasClosed && Sp != null)
                    Sp.Close();
                // Also on the early returns inside try, so the watcher thread is released.
                _transfertPending = false;
            }
            // An Aborted YModem status also gives false, even when no exception was thrown.
            return success && Ymm.Status != YModemStatus.Aborted;
        }
        /// <summary>
        /// Same frame and handover as the reader overload, but this overload opens the file itself
        /// after the request, sends it under its own file name and closes it in finally.
        /// </summary>
        public bool ManageParametricDownload(string fileName, string startAddress, string eraseLength)
        {
            bool IWasClosed = false;
            bool success = true;
            BinaryReader br = null;
            if (Sp == null)
                return false;

            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;

            try
            {
                if (!File.Exists(fileName))
                    return false;
                if ((startAddress == String.Empty) || (startAddress.Length > 8))
                    return false;
                startAddress = "0x" + startAddress;
                if (eraseLength.Length > 8)
                    return false;
                if (eraseLength == String.Empty)
                    eraseLength = "0";

                int i, j = startAddress.Length + eraseLength.Length + 3;
                byte[] buff = new byte[j];
                i = 0;
                buff[i++] = (byte)BLMenuCommandChar.ParamDownloadFile;
                foreach (char c in startAddress.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;
                foreach (char c in eraseLength.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;

                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                if (!DetectBL())
                    return false;
                Sp.Write(buff, 0, j);

                Thread.Sleep(100);
                DateTime start = DateTime.Now;
                // 3 s drain of the target's reply before YModem starts.
                while ((DateTime.Now - start).TotalSeconds < 3)
                {
                    if (Sp.BytesToRead > 0)
                        Sp.ReadByte();
                }


                br = new BinaryReader(File.OpenRead(fileName));
                Ymm.DownloadFile(br, Path.GetFileName(fileName));


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                success = false;
                Sp = null;
            }
            finally
            {
                if (br != null)
                    br.Close();
                if (IWasClosed && Sp != null)
                    Sp.Close();
                _transfertPending = false;
            }
            return success && Ymm.Status != YModemStatus.Aborted;
        }
        /// <summary>
        /// Wraps the file as an STM32 BinCodeFile and returns false if the file does not exist; the
        /// wrapper is closed after the transfer.
        /// </summary>
        public bool ManageDownload(string fileName)
        {

            if (!File.Exists(fileName))
                return false;
            BinaryReader br = new BinaryReader(File.OpenRead(fileName));
            if (br == null)
                return false;
            BinCodeFile bcf = new BinCodeFile(br, Path.GetFileName(fileName), (int)TargetEnum.STM32);
            bool success = ManageDownload(bcf);
            bcf.Close();
            return success;


        }
        /// <summary>
        /// Sends the single DownloadFile command byte and hands the BinCodeFile to YModem; there is
        /// no address or erase frame.
        /// </summary>
        public bool ManageDownload(BinCodeFile bcf)
        {
            bool IWasClosed = false;
            bool success = true;
            if (Sp == null)
                return false;

            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;

            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                if (!DetectBL())
                    return false;
                byte[] buff = new byte[1];
                buff[0] = (byte)BLMenuCommandChar.DownloadFile;
                Sp.Write(buff, 0, 1);

                Thread.Sleep(100);
                DateTime start = DateTime.Now;
                while ((DateTime.Now - start).TotalSeconds < 3)
                {
                    if (Sp.BytesToRead > 0)
                        Sp.ReadByte();
                }

                Ymm.DownloadFile(bcf);
                // bcf is closed here only when the transfer was not aborted; the string overload
                // closes it again afterwards.
                if (Ymm.Status == YModemStatus.Aborted)
                    success = false;
                else
                    bcf.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                success = false;
                Sp = null;
            }
            finally
            {
                if (IWasClosed && Sp != null)
                    Sp.Close();
                _transfertPending = false;
            }
            return success;
        }

        /// <summary>
        /// Reads a memory range from the target into fileName. The request frame has the same
        /// layout as the parametric download, with ParamUploadFile as the first byte.
        /// </summary>
        public bool ManageParametricUpload(string fileName,string startAddress,string uploadLength)
        {
            bool IWasClosed = false;
            bool success = true;
            BinaryWriter bw = null;
            if (Sp == null)
                return false;

            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;

            try
            {
                if((startAddress == String.Empty)||(startAddress.Length>8))
                    return false;
                startAddress = "0x" + startAddress;
                if (uploadLength.Length > 8)
                    return false;
                // An empty length is sent as "128".
                if (uploadLength == String.Empty)
                    uploadLength = "128";

                int i,j = startAddress.Length + uploadLength.Length + 3;
                byte[] buff = new byte[j];
                i = 0;
                buff[i++] = (byte)BLMenuCommandChar.ParamUploadFile;
                foreach (char c in startAddress.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;
                foreach (char c in uploadLength.ToCharArray())
                    buff[i++] = (byte)c;
                buff[i++] = 0;

                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }
                if (!DetectBL())
                    return false;

                Sp.Write(buff, 0, j);

                Thread.Sleep(100);
                DateTime start = DateTime.Now;
                while ((DateTime.Now - start).TotalSeconds < 3)
                {
                    if (Sp.BytesToRead > 0)
                        Sp.ReadByte();
                }
                // Any existing file is replaced, and only after the request and drain, so a
                // failure before that point leaves the old file in place.
                if (File.Exists(fileName))
                    File.Delete(fileName);

                bw = new BinaryWriter(File.Create(fileName));
                Ymm.UploadFile(bw,Path.GetFileName(fileName));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                success = false;
                Sp = null;
            }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (IWasClosed && Sp != null)
                    Sp.Close();
                _transfertPending = false;
            }
            return success && Ymm.Status != YModemStatus.Aborted;
        }

        /// <summary>
        /// Unlike the other commands, this one sends UploadFile without calling DetectBL first and
        /// drains for only 1 s.
        /// </summary>
        public bool ManageUpload(string fileName)
        {
            bool IWasClosed = false;
            bool success = true;
            BinaryWriter bw = null;
            if (Sp == null)
                return false;

            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;

            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }
                byte[] buff = new byte[1];
                buff[0] = (byte)BLMenuCommandChar.UploadFile;
                Sp.Write(buff, 0, 1);

                DateTime start = DateTime.Now;
                while ((DateTime.Now - start).TotalSeconds < 1)
                {
                    if (Sp.BytesToRead > 0)
                        Sp.ReadByte();
                }
                if (File.Exists(fileName))
                    File.Delete(fileName);

                bw = new BinaryWriter(File.Create(fileName));
                Ymm.UploadFile(bw,Path.GetFileName(fileName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                success = false;
                Sp = null;
            }
            finally
            {
                if (bw != null)
                    bw.Close();
                if (IWasClosed && Sp != null)
                    Sp.Close();
                _transfertPending = false;
            }
            return success && Ymm.Status != YModemStatus.Aborted;
        }

        /// <summary>
        /// Sends JumpToAppli and then stops the watcher and releases the port entirely, so a port
        /// must be assigned again before further use.
        /// </summary>
        public bool JumpToApplication()
        {
            if (Sp == null)
                return false;

            _transfertPending = true;
            freeze_event = true;
            while (!_ActivityHolded)
            {
                System.Threading.Thread.Sleep(10);
            }
            freeze_event = false;
            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                }
                byte[] buff = new byte[1];
                buff[0] = (byte)BLMenuCommandChar.JumpToAppli;
                Sp.Write(buff, 0, 1);


                Thread.Sleep(100);
                // Stopping the watcher first lets the Sp = null in finally take effect, since the
                // setter ignores assignments while Started is true.
                Started = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Sp = null;
            }
            finally
            {
                if (Sp != null)
                {
                    Sp.Close();
                    Sp.Dispose();
                    Sp = null;
                }
                // The 1 s wait runs on every path, including after an exception.
                System.Threading.Thread.Sleep(1000);
            }
            _transfertPending = false;
            // Returns true even when writing the command failed.
            return true;
        }
        public void GetBootLoaderVersion()
        {
            bool IWasClosed = false;
            if (Sp == null)
                return;
            // Called by the watcher thread, the read already has the port: it neither waits for
            // itself nor touches the flags of a transfer that waits meanwhile.
            bool IAmWatcher = Thread.CurrentThread == t_activity;

            if (!IAmWatcher) _transfertPending = true;
            if (!IAmWatcher) freeze_event = true;
            while (!_ActivityHolded && !IAmWatcher)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (!IAmWatcher) freeze_event = false;

            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                if (!DetectBL())
                    return;
                byte[] buff = new byte[1];
                buff[0] = (byte)BLMenuCommandChar.VersionBL;
                Sp.Write(buff, 0, 1);
                Thread.Sleep(100);
                DateTime stt = DateTime.Now;
                byte[] version = new byte[50];
                int j = 0;
                bool complete = false;
                // Stops after 50 bytes, at a NUL byte, or after 30 s, whichever comes first.
                while ((j < 50) && (!complete) && ((DateTime.Now - stt).TotalSeconds < 30))
                {
                    if (Sp.BytesToRead > 0)
                    {
                        version[j] = (byte)Sp.ReadByte();
                        if (version[j] == 0)
                            complete = true;
                        // An 'M' in the first slot is the menu prompt, so it is overwritten by the
                        // next byte instead of being kept.
                        if (!((j == 0) && (version[j] == 'M')))
                            j++;
                    }
                }
                // For example, the bytes 'M','1','.','2',0 leave version = "1.2\0", so ver =
                // "1.2".
                if (complete)
                {
                    j = 0;
                    string ver = "";
                    while (version[j] != 0)
                        ver += ((char)version[j++]).ToString();
                    VersionBL = ver;

                }
                else
                    VersionBL = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Sp = null;
            }
            finally
            {
                if (IWasClosed && Sp != null)
                    Sp.Close();
                if (!IAmWatcher) _transfertPending = false;
            }
        }
        /// <summary>
        /// Same exchange as GetBootLoaderVersion with the VersionBoard command, storing into
        /// VersionBoard.
        /// </summary>
        public void GetBoardVersion()
        {
            bool IWasClosed = false;
            if (Sp == null)
                return;
            // Called by the watcher thread, the read already has the port: it neither waits for
            // itself nor touches the flags of a transfer that waits meanwhile.
            bool IAmWatcher = Thread.CurrentThread == t_activity;

            if (!IAmWatcher) _transfertPending = true;
            if (!IAmWatcher) freeze_event = true;
            while (!_ActivityHolded && !IAmWatcher)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (!IAmWatcher) freeze_event = false;

            try
            {
                if (!Sp.IsOpen)
                {
                    Sp.Open();
                    IWasClosed = true;
                }

                if (!DetectBL())
                    return;
                byte[] buff = new byte[1];
                buff[0] = (byte)BLMenuCommandChar.VersionBoard;
                Sp.Write(buff, 0, 1);
                Thread.Sleep(100);
                DateTime stt = DateTime.Now;
                byte[] version = new byte[50];
                int j = 0;
                bool complete = false;
                while ((j < 50) && (!complete) && ((DateTime.Now - stt).TotalSeconds < 30))
                {
                    if (Sp.BytesToRead > 0)
                    {
                        version[j] = (byte)Sp.ReadByte();
                        if (version[j] == 0)
                            complete = true;
                        if (!((j == 0) && (version[j] == 'M')))
                            j++;
                    }
                }
                if (complete)
                {
                    j = 0;
                    string ver = "";
                    while (version[j] != 0)
                        ver += ((char)version[j++]).ToString();
                    VersionBoard = ver;

                }
                else
                    VersionBoard = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (IWasClosed && Sp != null)
                    Sp.Close();
                if (!IAmWatcher) _transfertPending = false;
            }
        }
        
        /// <summary>
        /// Watcher loop: it opens the port, reads both versions once, then every 10 ms either polls
        /// for the prompt or, when a transfer is pending, raises the hold and leaves the port
        /// alone.
        /// </summary>
        private void Thread_Checkactivity()
        {
            DateTime lastVerification = DateTime.Now;
            // Not held while the two version queries run (Started left _ActivityHolded false), so a
            // transfer method started meanwhile waits until they finish.
            try
            {
                Sp.Open();
                GetBootLoaderVersion();
                GetBoardVersion();
                while (Started)
                {
                    // While no transfer is pending, the watcher owns the port and keeps
                    // _ActivityHolded false.
                    if (!_transfertPending)
                    {
                        _ActivityHolded = false;
                        DetectBL();
                        if (KeepAlive)
                        {
                            if ((DateTime.Now - lastVerification).TotalMilliseconds > 2000)
                            {
                                // Still not held, so that a transfer started meanwhile waits
                                // for the query to finish.
                                GetBootLoaderVersion();
                                lastVerification = DateTime.Now;
                            }
                        }
                        // Fires on every idle pass, about every 10 ms plus detection time, whether
                        // or not anything changed.
                        if (!freeze_event)
                            CallOnActivityEvent();
                    }
                    else
                    {
                        // Acknowledges the pending transfer; the waiting caller proceeds once it
                        // sees this.
                        _ActivityHolded = true;
                    }
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The watcher has stopped, so a new port can be assigned.
                Started = false;
                Sp = null;
            }
            finally
            {
                // Runs only while a port is still assigned. In the catch path, Sp has already been
                // cleared, because Started became false first.
                if (Sp != null)
                    Sp.Close();
                // The hold is left raised after exit, so later transfers do not spin waiting for a
                // watcher that is gone.
                _ActivityHolded = true;
            }
        }
    }
}

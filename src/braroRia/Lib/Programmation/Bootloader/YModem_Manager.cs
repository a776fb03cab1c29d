/*
 * Runs a YMODEM file transfer over a serial port in either direction, blocking the calling thread
 * until it finishes or aborts. DownloadFile sends a file: InitDownload sends the 128-byte header
 * block 0 holding name and size, DownloadDataPacket sends each numbered data block with a CRC-16
 * and retries on NAK or timeout, EndDownload sends EOT, and a second InitDownload with an empty
 * name ends the batch. UploadFile receives a file: InitUpload requests CRC mode and parses block
 * 0, then UploadDataPacket reads, checks and acknowledges each frame until FileSize bytes are
 * written. Both paths share the port sp, the counters, and the Status, Mode, CurrentBlock and
 * FileSize properties, whose setters raise the change events.
 */
using System;
using System.Windows.Forms;
using System.IO;
using braroRia.Lib.Debug.Journal;
using braroRia.Lib.Communication.ezSerialPort;

namespace braroRia.Lib.Programmation.Bootloader
{
    public class YModem_Manager
    {
        /// <summary>
        /// Must be assigned before any transfer starts, because every frame, control byte and
        /// buffer drain goes through it.
        /// </summary>
        public SafeSerialPort sp;

        // YMODEM transfert
        #region YMODEM transfert
        // identify if the receiver has a crc-16 transmission capability, specifying a 128-, 1024-, or "G" ASCII-coded command/block size
        public short BlockSizeRx;

        // this is the size we send data /block to the YMODEM client
        public int DataBlockSize;

        /// <summary>
        /// Frame payload size in use while sending: 128 while block 0 is built in InitDownload,
        /// DataBlockSize while data blocks are sent.
        /// </summary>
        public int currentBlockSizeDownload;
        /// <summary>
        /// On send, the sum of file bytes in blocks the receiver has acknowledged, not counting the
        /// 0xFF padding. On receive, the number of bytes written to the output file.
        /// </summary>
        public int validatedTransferedDataByte;
        /// <summary>
        /// File bytes held by the block being sent. It is set on each attempt and returns to 0 once
        /// the block is acknowledged.
        /// </summary>
        public int currentBlockDataSize;
        public int remainingDataByte;

        /// <summary>
        /// Handlers run synchronously on the thread running the transfer, inside the property
        /// setters that raise them.
        /// </summary>
        public event YModemStatusChangeEventHandler OnStatusChange;
        public event EventHandler OnTransfertDataChange;
        public event EventHandler OnError;

        /// <summary>
        /// OnStatusChange fires on a change of Mode as well as of Status, and it always passes the
        /// current Status.
        /// </summary>
        private void CallEventOnStatusChange()
        {
            if (OnStatusChange != null)
            {
                OnStatusChange(this, Status);
            }
        }
        private void CallEventOnTransfertDataChange()
        {
            if (OnTransfertDataChange != null)
            {
                OnTransfertDataChange(this, null);
            }
        }
        private void CallEventOnError()
        {
            if (OnError != null)
            {
                OnError(this, null);
            }
        }

        private YModemStatus _status;
        /// <summary>
        /// When Status changes to Aborted, OnStatusChange fires before AbortType is written. A
        /// handler therefore still reads the previous abort reason.
        /// </summary>
        public YModemStatus Status
        {
            get { return _status; }
            protected set
            {
                if (_status != value)
                {
                    _status = value;
                    CallEventOnStatusChange();
                }

            }
        }

        private YModemAbortType _abortType;
        /// <summary>
        /// Raises no event. Callers often overwrite the BySender value left by SendAbort with a
        /// more specific reason.
        /// </summary>
        public YModemAbortType AbortType
        {
            get { return _abortType; }
            protected set
            {
                if (_abortType != value)
                {
                    _abortType = value;
                }
            }
        }

        private YModemMode _mode;
        public YModemMode Mode
        {
            get { return _mode; }
            protected set
            {
                if (_mode != value)
                {
                    _mode = value;
                    CallEventOnStatusChange();
                }
            }
        }

        // Numero du block en cours de transfert
        private byte _currentBlock;
        /// <summary>
        /// The frame header carries this byte as the block number, so incrementing past 255 wraps
        /// to 0 in the default unchecked context.
        /// </summary>
        public byte CurrentBlock
        {
            get { return _currentBlock; }
            protected set
            {
                if (_currentBlock != value)
                {
                    _currentBlock = value;
                    CallEventOnTransfertDataChange();
                }
            }
        }
        private long _totalBlock;
        /// <summary>
        /// Only the FileSize setter computes this value; a change raises OnTransfertDataChange.
        /// </summary>
        public long TotalBlock
        {
            get { return _totalBlock; }
            protected set
            {
                if (_totalBlock != value)
                {
                    _totalBlock = value;
                    CallEventOnTransfertDataChange();
                }
            }
        }

        /// <summary>
        /// Used as the overall limit for the EOT exchange in EndDownload and as the per-attempt
        /// frame receive timeout in UploadDataPacket.
        /// </summary>
        public double WaitSYN_seconde = 60;
        /// <summary>
        /// Only DownloadDataPacket reads this value. WaitACK_seconde is a separate field used by
        /// the other waits, so changing one leaves the other at 10 s.
        /// </summary>
        public double WaitACK_milliseconde = 10 * 1000;
        public double WaitACK_seconde = 10;
        /// <summary>
        /// Number of attempts per frame before giving up. With the 10 s waits, a silent receiver
        /// holds block 0 for about 50 s before the abort.
        /// </summary>
        public int MaxPacketRetry = 5;

        // FileName of the download/upload file in transfert
        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            protected set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    CallEventOnTransfertDataChange();
                }
            }
        }

        // The FileSize of the uploaded/downloaded file
        private long _fileSize;
        /// <summary>
        /// DataBlockSize must be nonzero before this setter sees a changed value, because it
        /// divides by it. Setting the current value again skips the recount and the event.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            protected set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    // The quotient is long integer division. With DataBlockSize 1024, a 3000-byte
                    // file gives 2 and TotalBlock 3; setting FileSize to 0 gives TotalBlock 1.
                    if (Math.Floor((double)(_fileSize / (DataBlockSize))) < (_fileSize / (DataBlockSize)))
                    {
                        TotalBlock = (long)Math.Floor((double)(_fileSize / (DataBlockSize))) + 2;
                    }
                    else
                        TotalBlock = (long)Math.Floor((double)(_fileSize / (DataBlockSize))) + 1;
                    // A size change can raise OnTransfertDataChange twice, once from the
                    // TotalBlock setter and once here.
                    CallEventOnTransfertDataChange();
                }
            }
        }

        // Constructor
        public YModem_Manager()
        {
            // Both values equal the fields' defaults, so neither setter raises an event here.
            Mode = YModemMode.None;
            Status = YModemStatus.Idle;

            JournalExe.AddEvent("Démarrage de la fenêtre principale");

            // data block transfert size
            DataBlockSize = 1024;
            // DataBlockSize is already set on the line above, so any later FileSize assignment
            // divides by 1024. _fileName starts as null, so this assignment counts as a change.
            FileName = string.Empty;
        }

        /// <summary>
        /// Download file on a demand basis
        /// </summary>
        /// <param name="filename"></param>
        public void DownloadFile(string filename)
        {
            // verifie le chemin
            if (!File.Exists(filename))
            {
                // The method returns without touching Status or Mode, so a missing file leaves the
                // manager idle.
                MessageBox.Show("Le fichier n'existe pas.", "Erreur fichier", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // création du fichier
            BinaryReader br = new BinaryReader(File.Open(filename, FileMode.Open));
            // File.Open runs before this try, so a failure to open the file reaches the caller
            // instead of setting Aborted. The finally block closes the reader on every path after
            // that.
            try
            {
                DownloadFile(br, filename);
            }
            catch (Exception ex)
            {
                // Une erreur (port, fichier) arrête le transfert.
                Status = YModemStatus.Aborted;
                // Only the string overloads catch exceptions; the BinaryReader and BinCodeFile
                // overloads let them propagate.
                AbortType = YModemAbortType.BySender;
                Mode = YModemMode.None;
            }
            finally
            {
                // close du fichier
                br.Close();
            }
        }

        /// <summary>
        /// Download a binary file a demand
        /// </summary>
        /// <param name="br"></param>
        /// <param name="filename"></param>
        public void DownloadFile(BinaryReader br, string filename = "")
        {
            // crée un objet binCodeFile
            BinCodeFile bcf = new BinCodeFile(br, filename, 3);

            // The sender later reads the data through bcf.Read and tracks progress with
            // bcf.Br.BaseStream.Position compared against FileSize.
            DownloadFile(bcf);
        }

        /// <summary>
        /// Sending sequence: header block 0, data blocks from 1, EOT, then an empty block 0. Each
        /// phase starts only while Status still holds the value the previous phase left.
        /// </summary>
        public void DownloadFile(BinCodeFile bcf)
        {
            // Block 0 is the header, and InitDownload logs CurrentBlock when it is accepted.
            CurrentBlock = 0;

            FileName = bcf.FileName;
            FileSize = bcf.fileSize;

            // The cast to int truncates sizes above int.MaxValue.
            remainingDataByte = (int)FileSize;
            validatedTransferedDataByte = 0;

            JournalExe.AddEvent("Start Download. Filesize = " + FileSize.ToString());

            if (sp == null)
            {
                JournalExe.AddEvent("Port non initialisé");
            }
            else
                JournalExe.AddEvent("Port = " + sp.PortName);

            // Setting Mode raises OnStatusChange with the Status from the previous transfer, which
            // may still be Aborted, until the next line replaces it.
            Mode = YModemMode.Download;

            Status = YModemStatus.InitTransfert;

            #region Initailise la transmission
            // initialise la transmission
            JournalExe.AddEvent("Init : Start");
            // On success InitDownload leaves Status at InitTransfert. On failure it leaves
            // Aborted, which skips the data and closing phases below.
            InitDownload();
            JournalExe.AddEvent("Init : End");

            // envoie le fichier par bloc de donnée
            if (Status == YModemStatus.InitTransfert)
            {
                // The first data block is numbered 1.
                CurrentBlock = 1;
                Status = YModemStatus.DataTransfert;

                // The position test comes first, so no empty block is read or sent once the whole
                // file has gone. A false return from DownloadDataPacket only comes with Status
                // already Aborted.
                while ((bcf.Br.BaseStream.Position < FileSize) && DownloadDataPacket(bcf) && Status == YModemStatus.DataTransfert)
                {
                    // The increment is skipped after the final block, so CurrentBlock ends on the
                    // number of the last block sent.
                    if (bcf.Br.BaseStream.Position < FileSize)
                        CurrentBlock++;
                } // end while loop
                if ((bcf.Br.BaseStream.Position < FileSize) && Status != YModemStatus.DataTransfert)
                {
                    // SendAbort writes BySender; the reason DownloadDataPacket left is kept.
                    YModemAbortType reason = AbortType;
                    SendAbort();
                    AbortType = reason;
                }
            }
            else
            {
                JournalExe.AddEvent("Transfert : Fail");
            }
            #endregion
            // envoie une fin de transmission
            if (Status == YModemStatus.DataTransfert)
            {
                // EndDownload leaves ClotureTransfert only on success; on failure it sets Aborted.
                Status = YModemStatus.ClotureTransfert;
                EndDownload();

                // With FileName empty, InitDownload sends the end-of-batch block 0, and a single
                // ACK completes it. Not after an aborted EOT, whose status it would reset.
                if (Status == YModemStatus.ClotureTransfert)
                {
                    FileName = "";
                    // With FileSize 0, the header carries the size text "0", and TotalBlock is
                    // recounted to 1.
                    FileSize = 0;
                    InitDownload();
                }
            }

            // vidage du buffer de lecture
            while (sp.BytesToRead > 0)
            {
                sp.ReadByte();
            }

            // The drain above runs after every outcome, so stray 'C', NAK or CAN bytes are not
            // left for the next transfer. Aborted is left in place so the caller can see the
            // outcome.
            if (Status != YModemStatus.Aborted)
            {
                Status = YModemStatus.Idle;
            }
            // Mode is reset even after an abort.
            Mode = YModemMode.None;
        }
        // init de l'envoie du fichier pour le YModem
        // envoie les informations du fichier et le premier block de données
        private void InitDownload()
        {
            // valide becomes true only when the receiver accepts block 0: ACK followed by 'C' for
            // a named file, or a single ACK for the empty end-of-batch block.
            bool valide = false;
            int errorByteTimeOut = 0;

            // Forcing InitTransfert lets the retry loop run when this method is called again from
            // ClotureTransfert to send the end-of-batch block.
            Status = YModemStatus.InitTransfert;
            // Block 0 always uses a 128-byte payload with an SOH header, whatever DataBlockSize
            // is.
            currentBlockSizeDownload = 128;

            // tableau des données à transférer
            int nbRetry = 0;
            // Layout: 3 header bytes, 128 payload bytes, 2 CRC bytes, 133 bytes in all.
            byte[] sendByte = new byte[currentBlockSizeDownload + 5];
            valide = false;
            nbRetry = 0;
            currentBlockDataSize = 0;

            // The header is block number 0 followed by its complement 0xFF.
            sendByte[0] = (byte)ControlChar.SOH;
            sendByte[1] = 0;
            sendByte[2] = 0xFF;

            // ajoute le nom du fichier
            int index = 3;
            foreach (char c in FileName.ToCharArray())
            {
                // The cast keeps only the low 8 bits of each char. If the name, its 0 terminator
                // and the size digits exceed 128 bytes, a write lands past the array and throws
                // IndexOutOfRangeException.
                sendByte[index++] = (byte)c;
            }
            // A 0 byte ends the name. The decimal size text follows immediately after it.
            sendByte[index++] = 0;

            // ajoute la taille du fichier
            char[] size = FileSize.ToString().ToCharArray();
            foreach (char c in size)
            {
                sendByte[index++] = (byte)c;
            }
            // Pads the rest of the payload with spaces (32) up to index 131, where the CRC starts.
            while (index < currentBlockSizeDownload + 3)
            {
                sendByte[index++] = 32;
            }

            // compute the CRC
            UInt16 calculatedCRC = ComputeCRC(sendByte, 3, 128);
            // put the crc inside the transmitted array
            sendByte[index++] = (byte)((calculatedCRC >> 8) & 0xFF);
            // The CRC covers only the 128 payload bytes from offset 3 and is stored high byte
            // first, at indexes 131 and 132.
            sendByte[index++] = (byte)(calculatedCRC & 0xFF);

            // Drains stale input, such as the receiver's repeated 'C' requests, so it is not read
            // as the reply to this block.
            while (sp.BytesToRead > 0)
            {
                sp.ReadByte();
            }

            // envoie les informations du fichier..
            while ((nbRetry < MaxPacketRetry) && (Status == YModemStatus.InitTransfert) && !valide)
            {
                // The block is rewritten on every attempt; a NAK or a timeout each count as one
                // retry.
                sp.Write(sendByte, 0, currentBlockSizeDownload + 5);
                DateTime start = DateTime.Now;
                errorByteTimeOut = 0;

                bool dataEnd = false;
                byte[] receiveByte = new byte[2];
                int indexByte = 0;
                // Waits up to WaitACK_seconde for the reply, one byte at a time. indexByte records
                // whether an ACK has already been seen.
                while ((!dataEnd) && ((DateTime.Now - start).TotalSeconds <= WaitACK_seconde) && (errorByteTimeOut < 2))
                {
                    // en attente de l'acquitement de reception du CRC
                    if (sp.BytesToRead > 0)
                    {
                        JournalExe.AddEvent("Time : " + (DateTime.Now - start).TotalMilliseconds.ToString());

                        // The byte is stored at indexByte, so receiveByte[0] holds the first reply
                        // byte the later cases test.
                        receiveByte[indexByte] = (byte)sp.ReadByte();
                        switch (receiveByte[indexByte])
                        {
                            case (byte)ControlChar.ACK:
                                {
                                    JournalExe.AddEvent("ACK");
                                    // An ACK as the first reply byte moves on to waiting for 'C',
                                    // except for the end-of-batch block, which the ACK alone
                                    // completes.
                                    errorByteTimeOut = 0;
                                    // est ce que l'on attends le CRC16 pour ce premier bloc de données
                                    if (indexByte == 0)
                                    {
                                        // fin de transfert
                                        if (FileName.Length == 0)
                                        {
                                            dataEnd = true;
                                            valide = true;
                                            JournalExe.AddEvent("Ack Fin de Transfert");
                                            break;
                                        }
                                        else
                                        {
                                            dataEnd = false;
                                            indexByte++;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A further ACK after the first keeps the state at "ACK
                                        // seen" and keeps waiting for 'C'.
                                        receiveByte[0] = (byte)ControlChar.ACK;
                                        break;
                                    }
                                }
                            case (byte)ControlChar.CRC16:
                                JournalExe.AddEvent("CRC16");
                                // A 'C' counts only after an ACK. A 'C' arriving before the ACK,
                                // such as a leftover request from the receiver, is ignored.
                                if ((indexByte != 1) || (receiveByte[0] != (byte)ControlChar.ACK))
                                {
                                    break;
                                }
                                dataEnd = true;
                                valide = true;
                                JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Validated");
                                break;
                            case (byte)ControlChar.CAN:
                                JournalExe.AddEvent("CAN");
                                // Two CAN bytes in a row abort. The first is stored at [0] and
                                // moves indexByte to 1, and the second finds [0] equal to CAN.
                                // After an ACK, one CAN replaces [0], so one more CAN aborts.
                                if (indexByte == 1)
                                {
                                    if (receiveByte[0] == (byte)ControlChar.CAN)
                                    {
                                        dataEnd = true;
                                        valide = false;
                                        currentBlockDataSize = 0;
                                        Status = YModemStatus.Aborted;
                                        AbortType = YModemAbortType.ByReceiver;
                                        JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : CAN received");
                                        break;
                                    }
                                    else
                                    {
                                        receiveByte[0] = (byte)ControlChar.CAN;
                                        break;
                                    }
                                }
                                else
                                {
                                    indexByte++;
                                    break;
                                }
                            case (byte)ControlChar.NAK:
                                JournalExe.AddEvent("NAK");
                                errorByteTimeOut = 0;
                                // dataEnd is set as well, so the timeout branch below does not
                                // count the same attempt a second time.
                                nbRetry++;
                                dataEnd = true;
                                break;
                            default:
                                JournalExe.AddEvent("OTHER");
                                // Unknown bytes are ignored and the wait goes on until its
                                // timeout.
                                errorByteTimeOut = 0;
                                break;
                        } // end switch
                    } // end if
                    
                    // The sleep runs on every pass, even after a byte was read, so at most one
                    // reply byte is consumed per 10 ms.
                    System.Threading.Thread.Sleep(10);
                } // end while timeout and data end

                // No decisive reply arrived within WaitACK_seconde. The attempt is counted and the
                // block is sent again.
                if (!dataEnd)
                {
                    // timeout
                    TimeSpan ts = DateTime.Now - start;
                    if (ts.TotalSeconds <= WaitACK_seconde)
                    {
                        if (errorByteTimeOut >= 2)
                        {
                            JournalExe.AddEvent("Timeout : " + (DateTime.Now - start).TotalMilliseconds.ToString());
                        }
                    }
                    else
                    {
                        JournalExe.AddEvent("Timeout : " + (DateTime.Now - start).TotalMilliseconds.ToString());
                    }
                    nbRetry++;
                }
            } // End nbretry while < nbpacketretry
            // Block 0 never accepted: no data block goes out.
            if (!valide && (Status == YModemStatus.InitTransfert))
            {
                // Skipped when a CAN already set Aborted. SendAbort writes BySender, which the
                // next line replaces with MaxRetry.
                SendAbort();
                AbortType = YModemAbortType.MaxRetry;
            }
        }

        // Valide la reception du datapacket YModem
        private bool DownloadDataPacket(BinCodeFile bcf)
        {
            // validChar is the return value: true only when the receiver acknowledged this block.
            bool validChar = false;
            int errorByteTimeOut = 0;

            // DataBlockSize is read afresh for each block.
            currentBlockSizeDownload = DataBlockSize;
            // tableau des données à transférer
            int nbRetry = 0;
            // Layout: 3 header bytes, the payload, and 2 CRC bytes at the end.
            byte[] sendByte = new byte[currentBlockSizeDownload + 5];

            // Lecture du block dans le fichier
            int numDataRead = bcf.Read(sendByte, 3, currentBlockSizeDownload);

            // complète le bloc avec des 0xFF en fin de fichier
            for (int i = numDataRead; i < currentBlockSizeDownload; i++)
            {
                // Pads a short last block with 0xFF. For example, 952 bytes read leave indexes 955
                // to 1026 filled with 255.
                sendByte[i + 3] = 255;
            }

            // compute the CRC
            UInt16 calculatedCRC = ComputeCRC(sendByte, 3, currentBlockSizeDownload);

            // put the crc inside the transmitted array

            sendByte[currentBlockSizeDownload + 3] = (byte)((calculatedCRC >> 8) & 0xFF);
            // The CRC is computed over the whole padded payload and stored high byte first.
            sendByte[currentBlockSizeDownload + 4] = (byte)(calculatedCRC & 0xFF);

            validChar = false;
            nbRetry = 0;

            // start char STX in YModem mode
            if (DataBlockSize == 1024)
                sendByte[0] = (byte)ControlChar.STX;
            else
                sendByte[0] = (byte)ControlChar.SOH;

            // data block number and complement
            sendByte[1] = CurrentBlock;
            // The complement lets the receiver check the number. For block 3 the bytes are 0x03
            // and 0xFC.
            sendByte[2] = (byte)(0xFF - CurrentBlock);

            // The loop stops on an ACK, on MaxPacketRetry counted failures, or when a CAN pair
            // moves Status to Aborted.
            while ((nbRetry < MaxPacketRetry) && (Status == YModemStatus.DataTransfert) && !validChar)
            {
                // Records the file bytes in this block so they can be added to the counters once
                // it is acknowledged.
                currentBlockDataSize = numDataRead;
                JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Start Transfert / retry " + nbRetry.ToString());

                // vide les buffers de reception
                while (sp.BytesToRead > 0)
                {
                    sp.ReadByte();
                }

                // The input is drained before each write, so only replies to this attempt are
                // seen.
                sp.Write(sendByte, 0, currentBlockSizeDownload + 5);
                // attend l'acquitement de l'envoie du rx
                bool dataEnd = false;
                errorByteTimeOut = 0;
                DateTime start = DateTime.Now;
                // Waits up to WaitACK_milliseconde for a decisive byte.
                while ((!dataEnd) && (((DateTime.Now - start).TotalMilliseconds <= WaitACK_milliseconde)))
                {
                    // en attente de l'acquitement de reception du CRC
                    if (sp.BytesToRead > 0)
                    {
                        JournalExe.AddEvent("Time : " + (DateTime.Now - start).TotalMilliseconds.ToString());

                        byte receiveByte;
                        do
                        {
                            // Skips runs of 'C' bytes and stops at the first other byte, or at the
                            // last byte available.
                            receiveByte = (byte)sp.ReadByte();
                        } while ((receiveByte == (byte)ControlChar.CRC16) && (sp.BytesToRead > 0));

                        // When the last byte read is a lone 'C', the wait ends with dataEnd false.
                        // The attempt is counted as a timeout and the block is resent at once.
                        if (receiveByte == (byte)ControlChar.CRC16)
                        {
                            break;
                        }
                        else
                        {
                            switch (receiveByte)
                            {
                                case (byte)ControlChar.ACK:
                                    validChar = true;
                                    dataEnd = true;
                                    JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Ack received");
                                    break;
                                case (byte)ControlChar.CAN:
                                    // CAN bytes are counted per attempt and need not be
                                    // consecutive; the second one aborts the transfer as
                                    // ByReceiver.
                                    errorByteTimeOut++;
                                    if (errorByteTimeOut >= 2)
                                    {
                                        dataEnd = true;
                                        Status = YModemStatus.Aborted;
                                        AbortType = YModemAbortType.ByReceiver;
                                        validChar = false;
                                    }
                                    JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : CAN received");
                                    break;
                                case (byte)ControlChar.NAK:
                                    // A NAK ends this attempt as one retry, and the same block is
                                    // resent.
                                    dataEnd = true;
                                    validChar = false;
                                    nbRetry++;
                                    JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Nak received");
                                    break;
                                default:
                                    // Other bytes are logged and ignored, and the wait continues.
                                    dataEnd = false;
                                    validChar = false;
                                    JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Invalid char received: " + receiveByte);
                                    break;
                            } // end switch
                        }
                    } // end if 
                    else
                    {
                        // The sleep runs only while no byte is pending.
                        System.Threading.Thread.Sleep(10);
                    }
                } // end while timeout and data end
                // A timeout, or a lone 'C' reply, counts one retry.
                if (!dataEnd)
                {
                    JournalExe.AddEvent("Time NACK: " + (DateTime.Now - start).TotalMilliseconds.ToString());
                    nbRetry++;
                    JournalExe.AddEvent("Data Block " + CurrentBlock.ToString() + " : Time out Ack");
                }
            }
            // The counters only move on an acknowledged block, so a retried block is never counted
            // twice.
            if (validChar)
            {
                validatedTransferedDataByte += currentBlockDataSize;
                remainingDataByte -= currentBlockDataSize;
                currentBlockDataSize = 0;
            }
            else if (nbRetry >= MaxPacketRetry)
            {
                // Skipped when a receiver CAN already set Aborted. In that case the caller sends
                // the abort itself.
                if (Status == YModemStatus.DataTransfert)
                {
                    // on envoie un abort pour faire comprendre de se mettre en etat d'attente
                    SendAbort();
                    Status = YModemStatus.Aborted;
                    // Status is already Aborted after SendAbort. The reason changes from BySender
                    // to MaxRetry.
                    AbortType = YModemAbortType.MaxRetry;
                }
            }
            return validChar;
        }

        // Envoie du End Of Transmitssion
        private void EndDownload()
        {
            // EOT is a single byte and is rewritten at the start of each round.
            byte[] sendByte = new byte[1];
            sendByte[0] = (byte)ControlChar.EOT;
            bool dataEnd = false;

            DateTime startTime = DateTime.Now;
            int nbRetry = 0;
            // nbCan is not reset between rounds, so CAN bytes from different rounds add up.
            int nbCan = 0;

            JournalExe.AddEvent("End Transfert : start");
            // With the defaults, 5 rounds of at most 10 s come to 50 s. The 60 s WaitSYN_seconde
            // limit matters only when other bytes keep resetting nbRetry.
            while (!dataEnd && (Status == YModemStatus.ClotureTransfert) && nbRetry < MaxPacketRetry && (DateTime.Now - startTime).TotalSeconds <= WaitSYN_seconde)
            {
                sp.Write(sendByte, 0, 1);

                // on attend le ack de reception
                DateTime start = DateTime.Now;
                // A CAN does not end this wait; the round lasts until an ACK or WaitACK_seconde. A
                // NAK falls into the default case, so EOT is rewritten only after the round ends.
                while (!dataEnd && ((DateTime.Now - start).TotalSeconds <= WaitACK_seconde))
                {
                    // en attente de l'acquitement de reception du CRC
                    if (sp.BytesToRead > 0)
                    {
                        byte receiveByte;
                        do
                        {
                            // 'C' bytes are skipped as in DownloadDataPacket.
                            receiveByte = (byte)sp.ReadByte();
                        } while ((receiveByte == (byte)ControlChar.CRC16) && (sp.BytesToRead > 0));

                        switch (receiveByte)
                        {
                            case (byte)ControlChar.ACK:
                                {
                                    nbRetry = 0;
                                    dataEnd = true;
                                    JournalExe.AddEvent("End Transfert : Ack received");
                                    break;
                                }
                            case (byte)ControlChar.CAN:
                                nbCan++;
                                JournalExe.AddEvent("End Transfert : Can received");
                                break;
                            default:
                                nbRetry = 0;
                                break;
                        }
                    } // end if
                }
                // nbRetry counts rounds without ACK, and any other byte resets it; nbCan counts CAN
                // bytes, and 2 mark the close as cancelled by the receiver and end the outer loop.
                if (nbCan >= 2)
                {
                    Status = YModemStatus.Aborted;
                    AbortType = YModemAbortType.ByReceiver;
                    JournalExe.AddEvent("End Transfert : Abort received");
                }
                else if (!dataEnd)
                {
                    nbRetry++;
                }
            }

            // l'etat aborted n'est pas affecté
            if (!dataEnd && Status != YModemStatus.Aborted)
            {
                // on envoie un abort pour faire comprendre de se mettre en etat d'attente
                SendAbort();

                // Reached when no ACK came within the retry or time limits, and no receiver abort
                // was recorded.
                Status = YModemStatus.Aborted;
                AbortType = YModemAbortType.MaxRetry;
            }
        }

        // upload file on demand
        public void UploadFile(string filename)
        {
            // verifie l'existance du fichier. sinon on le crée.
            if (File.Exists(filename))
            {
                // An existing file at the path is deleted first, so the received data always
                // starts an empty file.
                File.Delete(filename);
            }
            // création du fichier
            BinaryWriter bw = new BinaryWriter(File.Create(filename));
            // File.Delete and File.Create run before this try, so their exceptions reach the
            // caller. The finally block closes the writer on every path after that.
            try
            {
                UploadFile(bw, filename);
            }
            catch (Exception ex)
            {
                // Une erreur (port, fichier) arrête le transfert.
                Status = YModemStatus.Aborted;
                AbortType = YModemAbortType.BySender;
                Mode = YModemMode.None;
            }
            finally
            {
                // close du fichier
                bw.Close();
            }
        }

        /// <summary>
        /// Upload a binary file a demand
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="filename"></param>
        public void UploadFile(BinaryWriter bw, string filename = "")
        {
            // initalize file name and size information
            validatedTransferedDataByte = 0;
            // CurrentBlock must be 0 here, because UploadDataPacket accepts only a frame whose
            // number equals CurrentBlock, and block 0 is the header.
            CurrentBlock = 0;

            // InitUpload appends the received name to this value, so FileName ends as the argument
            // followed by the sent name.
            FileName = filename;

            Mode = YModemMode.Upload;

            Status = YModemStatus.InitTransfert;
            // Initialise the connection transfert
            InitUpload();
            // load and write a block packet data
            if (Status == YModemStatus.InitTransfert)
            {
                // Data blocks are expected from number 1 upward.
                CurrentBlock++;

                Status = YModemStatus.DataTransfert;
                byte[] receiveBuffer;

                // A header size of 0 means the loop never runs. The loop stops when a frame fails
                // all its retries.
                while ((validatedTransferedDataByte < FileSize) && UploadDataPacket(out receiveBuffer))
                {
                    // write received data
                    for (int i = 3; i < receiveBuffer.Length - 2; i++)
                    {
                        // Bytes past FileSize are dropped. With FileSize 3000 and 1024-byte
                        // blocks, only the first 952 bytes of block 3 are written.
                        if (bw.BaseStream.Length < FileSize)
                        {
                            bw.Write(receiveBuffer[i]);
                            validatedTransferedDataByte++;
                        }
                    }
                    CurrentBlock++;
                } // end while loop
                // Fewer bytes than announced means a frame failed its retries, so the sender is
                // told to stop.
                if (validatedTransferedDataByte < FileSize)
                {
                    SendAbort();
                }
            } // end if

            // envoie une fin de transmission
            if (Status == YModemStatus.DataTransfert)
            {
                // The closing phase waits for EOT, reads the end-of-batch block 0, then waits
                // again.
                Status = YModemStatus.ClotureTransfert;
                // attend l'acquittement du end
                bool acquitte = false;
                DateTime start = DateTime.Now;
                int nbRetry = 0;
                // Waits up to WaitACK_seconde for EOT. If none arrives, Status stays
                // ClotureTransfert and the steps below still run.
                while (!acquitte && ((DateTime.Now - start).TotalSeconds < WaitACK_seconde))
                {
                    // en attente de l'acquitement de reception du CRC
                    if (sp.BytesToRead > 0)
                    {
                        byte receiveByte;
                        do
                        {
                            receiveByte = (byte)sp.ReadByte();
                        } while ((receiveByte == (byte)ControlChar.CRC16) && (sp.BytesToRead > 0));

                        switch (receiveByte)
                        {
                            case (byte)ControlChar.EOT:
                                // The first EOT seen is acknowledged at once.
                                SendControlChar(ControlChar.ACK);
                                acquitte = true;
                                break;
                            case (byte)ControlChar.CAN:
                                // Two CAN bytes in this wait abort the transfer. AbortType is not
                                // changed here.
                                nbRetry++;
                                if (nbRetry >= 2)
                                {
                                    Status = YModemStatus.Aborted;
                                }
                                break;
                        }
                    } // end if
                }
                if (Status == YModemStatus.ClotureTransfert)
                {
                    // Resetting the block number lets UploadDataPacket accept the end-of-batch
                    // block numbered 0.
                    CurrentBlock = 0;

                    byte[] buffer;
                    // lit un dernier block YModem qui doit être vide
                    if (!UploadDataPacket(out buffer))
                    {
                        // Both the failed read and a non-empty block leave Status at
                        // ClotureTransfert, so the final wait runs either way.
                        Status = YModemStatus.ClotureTransfert;
                    }
                    else
                    {
                        if (buffer[3] != 0)
                        {
                            Status = YModemStatus.ClotureTransfert;
                        }
                    }
                }
                // attend le premier block de fin de connection
                if (Status == YModemStatus.ClotureTransfert)
                {
                    Status = YModemStatus.ClotureTransfert;
                    // attend l'acquittement du end
                    bool end = false;
                    DateTime startTime = DateTime.Now;
                    nbRetry = 0;
                    // A second wait of up to WaitACK_seconde; an EOT here is also acknowledged.
                    while (!end && ((DateTime.Now - startTime).TotalSeconds < WaitACK_seconde))
                    {
                        // en attente de l'acquitement de reception du CRC
                        if (sp.BytesToRead > 0)
                        {
                            byte receiveByte;
                            do
                            {
                                receiveByte = (byte)sp.ReadByte();
                            } while ((receiveByte == (byte)ControlChar.CRC16) && (sp.BytesToRead > 0));

                            switch (receiveByte)
                            {
                                case (byte)ControlChar.EOT:
                                    SendControlChar(ControlChar.ACK);
                                    end = true;
                                    break;
                                case (byte)ControlChar.CAN:
                                    nbRetry++;
                                    if (nbRetry >= 2)
                                    {
                                        Status = YModemStatus.Aborted;
                                    }
                                    break;
                            }
                        } // end if
                    }
                }
            }
            // Only a transfer that did not abort returns to Idle.
            if (Status != YModemStatus.Aborted)
            {
                Status = YModemStatus.Idle;
            }
            Mode = YModemMode.None;
        }
        // init de l'envoie du fichier pour le YModem
        // recois les informations du fichier et formatte le fichier Ymodem
        private void InitUpload()
        {
            // envoi le char CRC16
            SendControlChar(ControlChar.CRC16);
            // The 'C' just sent asks the sender to use CRC-16 and to send block 0, which is read
            // next.
            System.Threading.Thread.Sleep(1);
            byte[] buffer;
            // lecture d'un block YModem
            if (!UploadDataPacket(out buffer))
            {
                SendAbort();
                return;
            }

            // on met définit les parametres du fichier
            // le premier block contient les infos du fichier XMODEM
            int index = 3;
            // recupere le nom du fichier
            for (; (index < buffer.Length) && (buffer[index] != 0); index++)
            {
                // The name is read up to the first 0 byte. Each byte is appended to the current
                // FileName.
                FileName = FileName + ((char)buffer[index]).ToString();
            }
            // Steps over the 0 terminator. Reaching the buffer end first means no terminator was
            // found, so the transfer is aborted.
            index++;
            if (index >= buffer.Length)
            {
                SendAbort();
                return;
            }
            // recupere la taille du fichier
            string str = "";
            // res stays 0 unless the text parses.
            Int64 res = 0;
            // The size ends at a 0, or at the space before the optional date.
            for (; (index < buffer.Length) && (buffer[index] != 0) && (buffer[index] != ' '); index++)
            {
                str += ((char)buffer[index]).ToString();
            }
            // A size that runs to the end of the buffer without a terminator aborts the transfer.
            if (index >= buffer.Length)
            {
                SendAbort();
                return;
            }
            // Text that is empty, not a number, or negative aborts the transfer. A valid value
            // becomes FileSize, whose setter counts TotalBlock from DataBlockSize even when the
            // sender used 128-byte frames.
            if (!Int64.TryParse(str, out res) || (res < 0))
            {
                SendAbort();
                return;
            }

            // fixe la taille du fichier à upload
            FileSize = res;
        }
        // updata data transfert
        // lecture des données d'un packet YModem
        private bool UploadDataPacket(out byte[] buffer)
        {
            // Returns true once a frame passes both checks and has been acknowledged. On failure,
            // buffer holds the last partial attempt.
            DateTime start = DateTime.Now;

            int nbDataRx = 0;
            // A 1024-byte frame plus 3 header and 2 CRC bytes gives 1029.
            int maxData = 1024 + 5;
            int nbRetry = 0;

            bool crcValid = false;
            buffer = new byte[maxData];
            // Each attempt starts a fresh frame and counts as one retry, success included.
            while (!crcValid && (nbRetry < MaxPacketRetry))
            {
                // reprend la réception du paquet depuis le début
                nbDataRx = 0;
                maxData = 1024 + 5;
                buffer = new byte[maxData];

                // loop with timeout
                start = DateTime.Now;
                // Reads until the frame is full, or until WaitSYN_seconde passes for this attempt.
                // Five attempts can therefore take up to 5 minutes.
                while (nbDataRx < maxData && ((DateTime.Now - start).TotalSeconds < WaitSYN_seconde))
                {
                    // read the stream
                    if (sp.BytesToRead > 0)
                    {
                        buffer[nbDataRx] = (byte)sp.ReadByte();

                        // recherche le mode 128 octets
                        if ((nbDataRx == 0) && (buffer[nbDataRx] == (byte)ControlChar.SOH))
                        {
                            // Only an SOH first byte selects the 133-byte frame. Any other first
                            // byte is taken as the start of a 1029-byte frame.
                            maxData = 128 + 5;
                            buffer = new byte[maxData];
                            buffer[0] = (byte)ControlChar.SOH;
                        }

                        nbDataRx++;
                    }
                }
                // A short frame at timeout is answered with NAK below.
                if (nbDataRx == maxData)
                {
                    // The CRC covers the payload only: 128 or 1024 bytes from offset 3.
                    UInt16 crc = ComputeCRC(buffer, 3, maxData - 5);

                    // The number byte must equal the complement of the next byte and match
                    // CurrentBlock, for example 0x01 and 0xFE for block 1.
                    if ((buffer[1] != (byte)(0xFF - buffer[2])) || (buffer[1] != CurrentBlock))
                    {
                        // Frame invalide, on renvoie un NAK
                        SendControlChar(ControlChar.NAK);
                    }
                    else if ((buffer[maxData - 2] != (byte)((crc >> 8) & 0xFF)) || (buffer[maxData - 1] != (byte)(crc & 0xFF)))
                    {
                        // CRC invalide, on renvoie un NAK
                        SendControlChar(ControlChar.NAK);
                    }
                    else
                    {
                        // Frame Valide on est bon
                        SendControlChar(ControlChar.ACK);
                        // The ACK is written before the method returns, so the sender moves on
                        // while the caller is still handling the data.
                        crcValid = true;
                    }
                }
                else
                {
                    // invalide, on renvoie un NAK
                    SendControlChar(ControlChar.NAK);
                }
                // Every NAK still counts here, so a frame is rejected at most MaxPacketRetry
                // times.
                nbRetry++;
            } // end while nbretry
            if (crcValid)
            {
                return true;
            }
            return false;
        }

        // Computes the CRC for a data buffer
        private UInt16 ComputeCRC(byte[] buf, int offset, int dataSize)
        {
            // Starts from 0 and feeds the payload bytes one at a time through UpdateCRC.
            UInt16 crc = 0;
            for (int i = 0; i < dataSize; ++i)
            {
                crc = UpdateCRC(buf[offset + i], crc);
            }
            // Two extra zero bytes push the last data bits through the register. The result is
            // then the CRC-16 with polynomial 0x1021 and initial value 0 that the frames carry.
            crc = UpdateCRC(0, crc);
            crc = UpdateCRC(0, crc);
            return crc;
        }

        // updates a partial CRC by adding another byte
        private UInt16 UpdateCRC(Byte c, ushort prevCRC)
        {
            // The register is held in 32 bits, so the bit shifted out of the top can be tested at
            // 0x10000.
            UInt32 crc = prevCRC;
            // The 0x100 marker rides above the data byte. When it reaches 0x10000, all 8 data bits
            // have been shifted in.
            UInt32 part = (UInt32)(c | 0x100);

            do
            {
                crc <<= 1;
                part <<= 1;
                // Brings the next data bit, most significant first, into the low end of the
                // register.
                if ((part & 0x100) != 0) ++crc;
                // When a 1 leaves the top of the register, the polynomial 0x1021 is applied.
                if ((crc & 0x10000) != 0) crc ^= 0x1021;
            }
            while ((part & 0x10000) == 0);

            // Only the low 16 bits are kept, so anything shifted above bit 16 is discarded.
            return ((UInt16)(crc & 0xFFFF));
        } // End of UpdateCRC

        // Envoie une fin de transfert pour le YModem
        private void SendAbort()
        {
            // Two CAN bytes in a row are what both receive loops in this class treat as a cancel.
            byte[] buffer = new byte[2];
            // on prévient les deux partie que l'on s'arrête avec le même CH
            buffer[0] = (byte)ControlChar.CAN;
            buffer[1] = (byte)ControlChar.CAN;
            sp.Write(buffer, 0, 2);
            // Status is set to Aborted and AbortType to BySender, both unconditionally. Several
            // callers then replace BySender with a more specific reason.
            this.Status = YModemStatus.Aborted;
            this.AbortType = YModemAbortType.BySender;
            JournalExe.AddEvent("Abort sended");
        }

        // Envoie d'un char de controle
        private void SendControlChar(ControlChar cc)
        {
            // Writes one byte with no wait for a reply.
            byte[] buffer = new byte[1];
            buffer[0] = (byte)cc;
            sp.Write(buffer, 0, 1);
        }
        #endregion

    }
}

namespace braroRia.Lib.Programmation.Bootloader
{
    /// <summary>
    /// ByReceiver follows two CAN bytes from the other side. BySender follows a CAN pair written by
    /// this class or a caught exception. MaxRetry follows exhausted retries or timeouts.
    /// </summary>
    public enum YModemAbortType
    {
        ByReceiver = 0,
        BySender = 1,
        MaxRetry = 2,
        TimeOutSYN = 3,
        TimeOutAck = 4
    }

	/// <summary>
	/// Single-byte YMODEM control codes, written and compared as bytes on the port.
	/// </summary>
	public enum ControlChar : byte
	{
		SOH = 0x01 ,
		STX = 0x02 ,
		EOT = 0x04 ,
		ACK = 0x06 ,
		DLE = 0x10 ,
		NAK = 0x15 ,
		CAN = 0x18 ,
		/// <summary>
		/// CRC16 and C share the value 0x43, ASCII 'C', which asks for CRC-16 mode. Only one of
		/// them can be used as a case label in a switch.
		/// </summary>
		CRC16 = 0x43 ,  // CRC 16
		C    = 0x43 ,   // CRC 16 "Receive"
	}

    /// <summary>
    /// Download is the sending side, DownloadFile. Upload is the receiving side, UploadFile.
    /// </summary>
    public enum YModemMode
    {
        None = 0,
        Download = 1,
        Upload = 2
    }

    /// <summary>
    /// Holds separate phase and abort codes. The manager's Status property uses YModemStatus
    /// instead.
    /// </summary>
    public enum YModemStatus_
    {
        Idle = 0,
        InitialiseDownload = 1,
        InitialiseDownloadComplete = 2,
        DataDownload = 3,       /* données */
        DataDownloadComplete = 4,
        ClotureDownload = 5,
        ClotureDownloadComplete = 6,
        FinishedDownload= 7,
          
        AbortedReceiver = 8,
        AbortedSender = 9,
        AbortedMaxRetry = 10,
        AbortedTimeOutSYN = 11,
        AbortedTimeOutAck = 12
    }

	/// <summary>
	/// A transfer goes from InitTransfert to DataTransfert to ClotureTransfert and then back to
	/// Idle. Aborted stays after the transfer returns, until the next transfer sets InitTransfert.
	/// </summary>
	public enum YModemStatus
	{
		Idle=0,
		InitTransfert=1,
		DataTransfert=2,
		ClotureTransfert=3,
		Aborted=4
	}

    // handler d'evenement "StatusChange"
    public delegate void YModemStatusChangeEventHandler(YModem_Manager sender, YModemStatus status);
}

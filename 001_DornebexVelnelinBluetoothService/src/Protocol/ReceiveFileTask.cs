/*
 * Receives one file from the remote side as a task matched by Id. A start block opens a temporary
 * file and an MD5 hash unless RejectFile is set. Chunk blocks are written at their offsets and fed
 * to the hash. An end block checks the final length and hash, renames the temp file on success and
 * reports the outcome through the owner's completion event. Every step queues a result block back
 * to the sender, the finish signal is raised only from the callback passed with the end result,
 * and an abort deletes both files and reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Dornebex.Velnelin.BluetoothServices.Protocol;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public class ReceiveFileTask : RunningTask
    {
        /// <summary>
        /// Open only between an accepted start block and the end block or an abort; otherwise null,
        /// which chunk and end handling treat as nothing to write.
        /// </summary>
        private FileStream fileStream;
        private MD5 hashBuilder;

        /// <summary>
        /// Uppercase hex of the MD5, set once the end block has been processed.
        /// </summary>
        private string hash;

        /// <summary>
        /// Both paths lie in the temp folder and are named from the task Id; data goes to
        /// TempFilename and is renamed to Filename only after a successful check.
        /// </summary>
        private string TempFilename { get; set; }
        private string Filename { get; set; }

        private StartSendFileBlock startSendFileBlock;

        private StartSendFileResultBlock startSendFileResultBlock;

        private EndSendFileBlock endSendFileBlock;

        private EndSendFileResultBlock endSendFileResultBlock;

        public StartSendFileBlock StartSendFileBlock
        {
            get => startSendFileBlock;
            internal set => startSendFileBlock = value;
        }

        /// <summary>
        /// When set before the start block arrives, the start is answered with Success false and no
        /// file is opened, so later chunks are answered with Success false too.
        /// </summary>
        internal bool RejectFile { get; set; }

        internal string Name { get; set; }

        /// <summary>
        /// Set once the start block is accepted and cleared by the first chunk; while it is set,
        /// DoMaintenance skips the base maintenance.
        /// </summary>
        private bool isFreeze { get; set; } = false;

        private readonly Dictionary<long, SendFileChunkBlock> pendingChunckBlock = new Dictionary<long, SendFileChunkBlock>();

        /// <summary>
        /// File position after the last written chunk, passed to SetProgress.
        /// </summary>
        private long nextOffset = 0;

        public ReceiveFileTask(ClientConnection owner) : base()
        {
            this.owner = owner;
        }


        /// <summary>
        /// The base class gets the block first. Each typed handler then returns false when the
        /// block's IdTask differs from this task's Id, so a block meant for another task is
        /// reported as not handled.
        /// </summary>
        public override bool ProcessBlock(IBlock block)
        {   
            if (base.ProcessBlock(block))
            {
                return true;
            }

            if (block is StartSendFileBlock startSendFileBlock)
            {
                if (ProcessStartSendFileBlock(startSendFileBlock))
                {
                    return true;
                }
            }
            else if (block is SendFileChunkBlock sendFileChuncbBlock)
            {
                if (ProcessSendFileChunckBlock(sendFileChuncbBlock))
                {
                    return true;
                }
            }
            else if (block is EndSendFileBlock endSendFileBlock)
            {
                if (ProcessEndSendFileBlock(endSendFileBlock))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Closes and deletes both files, reports a failed transfer with no path, and clears the
        /// names and the hash, so an aborted task leaves nothing in the temp folder.
        /// </summary>
        public override void BeforeAbortSignal()
        {
            base.BeforeAbortSignal();
            DisposeFiles();
            DeleteFiles();
            owner.RaiseOnFileTransferComplete(new ClientConnectionFileTransferCompleteEventArgs(this, false, null));
            Dispose();
        }

        private void Dispose()
        {
            DisposeFiles();

            hash = null;

            TempFilename = null;
            Filename = null;
        }

        private void DisposeFiles()
        {
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }

            if (hashBuilder != null)
            {
                hashBuilder.Dispose();
                hashBuilder = null;
            }               
        }

        private void DeleteFiles()
        {
            DeletedFile(TempFilename);
            DeletedFile(Filename);
        }

        /// <summary>
        /// Returns true when there is nothing to delete or the deletion worked, and false only when
        /// File.Delete throws, an exception that is swallowed here.
        /// </summary>
        private bool DeletedFile(string filename)
        {
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts or rejects the transfer announced by the start block. Example: the Id in N
        /// format gives 32 hex digits, so for "photo.jpg" the data goes to &lt;hex&gt;.jpg.tmp and
        /// ends up as &lt;hex&gt;.jpg in the temp folder. The result block is queued in finally, so
        /// it is sent even if opening the file throws, though the exception still propagates.
        /// </summary>
        private bool ProcessStartSendFileBlock(StartSendFileBlock block)
        {
            if (block.IdTask != Id)
            {
                return false;
            }


            var startSendFileResultBlock = new StartSendFileResultBlock();

            try
            {
                this.startSendFileResultBlock = startSendFileResultBlock;

                startSendFileResultBlock.IdTask = Id;
                startSendFileResultBlock.Name = Name ?? "";

                startSendFileBlock = block;

                if (!this.RejectFile)
                {
                    var extension = Path.GetExtension(block.Filename);
                    var name = Id.ToString("N");

                    this.TempFilename = Path.Combine(Path.GetTempPath(), name + extension + ".tmp");
                    this.Filename = Path.Combine(Path.GetTempPath(), name + extension);
                    this.fileStream = File.Open(TempFilename, FileMode.Create, FileAccess.Write, FileShare.None);

                    hashBuilder = MD5.Create();
                    hash = null;

                    startSendFileResultBlock.Success = true;

                    RaiseOnLog(new LogEventArgs(GetType().Name, "Status", "StartSendFile"));

                    // Progress runs from 0 to the length declared in the start block.
                    SetProgress(0, startSendFileBlock.Length, 0);

                    isFreeze = true;
                }
                else
                {
                    RaiseOnLog(new LogEventArgs(GetType().Name, "Status", "StartSendFile Rejected"));
                    startSendFileResultBlock.Success = false;
                }

                return true;
            }
            finally
            {
                owner.EnqueueSend(startSendFileResultBlock);
            }
        }

        /// <summary>
        /// Writes one chunk at its offset, seeking only when the offset differs from the current
        /// position, and answers with a result block carrying the same offset. The MD5 is fed in
        /// arrival order, so it equals the file's hash only when chunks arrive in order without
        /// repeats. With no open file the chunk is still acknowledged, with Success false.
        /// </summary>
        private bool ProcessSendFileChunckBlock(SendFileChunkBlock block, bool ignorePendingQueue = false)
        {
            if (block.IdTask != Id)
            {
                return false;
            }

            isFreeze = false;

            var sendFileChunckResultBlock = new SendFileChunkResultBlock();

            try
            {
                sendFileChunckResultBlock.Success = false;
                sendFileChunckResultBlock.IdTask = Id;
                sendFileChunckResultBlock.Offset = block.Offset;

                if (fileStream != null)
                {
                    if (fileStream.Position != block.Offset)
                    {
                        fileStream.Seek(block.Offset, SeekOrigin.Begin);
                    }

                    fileStream.Write(block.Data, 0, block.Data.Length);
                    nextOffset = fileStream.Position;

                    hashBuilder.TransformBlock(block.Data, 0, block.Data.Length, block.Data, 0);

                    SetProgress(0, startSendFileBlock.Length, nextOffset);

                    sendFileChunckResultBlock.Success = true;
                }

                return true;
            }
            finally
            {
                RaiseOnLog(new LogEventArgs(GetType().Name, "Stataus", "Sending Confirmation to Android"));
                owner.EnqueueSend(sendFileChunckResultBlock);
            }
        }

        /// <summary>
        /// Closes the file and completes the MD5, then marks success only if the written length
        /// equals the length announced at start and the hex hash equals block.Hash, ignoring case.
        /// Example: if 1,000 bytes were announced but 999 were written, Success stays false even
        /// with a matching hash.
        /// </summary>
        private bool ProcessEndSendFileBlock(EndSendFileBlock block)
        {
            if (block.IdTask != Id)
            {
                return false;
            }

            var endSendFileResultBlock = new EndSendFileResultBlock();
            try
            {
                this.endSendFileBlock = block;
                endSendFileResultBlock.Success = false;
                endSendFileResultBlock.IdTask = Id;
                this.endSendFileResultBlock = endSendFileResultBlock;

                // No open file means the transfer was rejected; the finally block still reports
                // failure and sends the reply.
                if (fileStream == null)
                {
                    return true;
                }

                var length = fileStream.Length;

                fileStream.Dispose();
                fileStream = null;

                // An empty final block completes the hash over everything already passed to
                // TransformBlock.
                hashBuilder.TransformFinalBlock(new byte[0], 0, 0);
                hash = String.Join("", hashBuilder.Hash.Select(x => x.ToString("X2")));
                hashBuilder.Dispose();

                if (startSendFileBlock.Length == length && hash.Equals(block.Hash, StringComparison.InvariantCultureIgnoreCase))
                {
                    endSendFileResultBlock.Success = true;
                }

                SetProgress(0, 1, 1);

                var duration = DateTime.UtcNow.Subtract(CreatedAt);
                RaiseOnLog(new LogEventArgs(GetType().Name, "Status", "EndSendFile, Success={0}, Hash={1}, Elapsed={2} s", endSendFileResultBlock.Success, hash, duration.TotalSeconds.ToString("#,##0.00")));

                return true;
            }
            finally
            {
                // On success the temp file is renamed, and a failed rename turns the result into a
                // failure before anything is reported; on failure both files are closed and
                // deleted.
                if (endSendFileResultBlock.Success)
                {
                    try
                    {
                        File.Move(TempFilename, Filename);
                    }
                    catch
                    {
                        endSendFileResultBlock.Success = false;
                    }
                }
                else
                {
                    DisposeFiles();
                    DeleteFiles();
                }

                // Completion is reported before the result block is queued, with the final path
                // only on success; RaiseOnFinish runs from the callback given to EnqueueSend.
                owner.RaiseOnFileTransferComplete(new ClientConnectionFileTransferCompleteEventArgs(this, endSendFileResultBlock.Success, endSendFileResultBlock.Success ? Filename : null));

                owner.EnqueueSend(endSendFileResultBlock, delegate(SendBlockItem item) 
                {
                    RaiseOnFinish();
                });
            }
        }


        public override void DoMaintenance()
        {
            if (isFreeze)
            {
                return;
            }

            base.DoMaintenance();
        }
    }
}

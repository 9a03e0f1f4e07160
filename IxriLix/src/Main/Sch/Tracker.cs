using System;
using System.Linq;
using ZalnoRix.Main;
using IxriLix.Main.Entry_Point;
using ZenteVel.Memory;

namespace IxriLix.Main.Sch
{
    /// <summary>
    /// Tracks communication progress and settings.
    /// </summary>
    public class Tracker
    {
        internal enum DsToSendEnum
        {
            DsAvailable,
            DsNotAvailable,
            ExceededTries,
            Cancelled
        }

        private class CheckList
        {
            internal enum RepeatEnum
            {
                RwMsgSent = 0,
                VerifyReadSent = 1,
                Verified = 2
            }

            internal enum StatusEnum
            {
                NoWorkDone = 0,
                RWSent,
                RWReply,
                VerifySent,
                Verified,
                Invalid,
                Giveup
            }

            internal StatusEnum Status;
            /// <summary>
            /// Counters indexed by RepeatEnum: read/write sends, verify reads, and verify restarts.
            /// </summary>
            internal byte[] Repeat = new byte[3];
        }

        private DataRequest _Request;
        private CheckList[] _Chklist;
        private System.Threading.CancellationToken _CancelToken;

        /// Readwrite attempts
        private byte _RwAttempts;

        /// Verify attempts
        private byte _VerifyAttempts;

        /// Position within the current track DS array
        private int _DataSeqPos;

        /// <summary>
        /// Constructor 
        /// </summary>
        internal Tracker(DataRequest Rqst, byte RwAttemps, byte VerifyAttempts, System.Threading.CancellationToken CancelToken)
        {
            _Request = Rqst;
            _RwAttempts = RwAttemps;
            _VerifyAttempts = VerifyAttempts;
            _CancelToken = CancelToken;

            // If the request does not have any data segments, for example when resetting or entering DFU mode then use one checklist
            if (_Request.Data == null || _Request.Data.Count() == 0)
            {
                _Chklist = new CheckList[1];
            }
            else
            {
                _Chklist = new CheckList[_Request.Data.Count()];
            }

            for (int i = 0; i < _Chklist.Length; i++)
            {
                _Chklist[i] = new CheckList();
            }
        }

        public DataRequest Request { get { return _Request; } }
        public System.Threading.CancellationToken CancelToken { get { return _CancelToken; } }
        /// <summary>
        /// Get percentage completion of request
        /// </summary>
        /// <returns></returns>
        internal byte GetPercentCompletion()
        {
            // Counts only segments the position has moved past, so this never reaches 100 by
            // itself. Example: at position 3 of 4 segments, 3 / 4 × 100 = 75.
            int DsIndexPosition = _DataSeqPos;
            int NumDataSegements = _Chklist.Length;
            double PrecentComplete = System.Math.Round
                ((((System.Convert.ToDouble(DsIndexPosition) / NumDataSegements) * 100)), 0);

            if (PrecentComplete > 100)
            {
                return (byte)100;
            }
            else
            {
                return System.Convert.ToByte(PrecentComplete);
            }
        }

        /// <summary>
        /// Processes recieved ready to send next message.
        /// </summary>
        /// <param name="Action">Action to send to peripheral</param>
        /// <param name="Packet">Mem block containing Address and Length to send</param>
        /// <returns>Availablity of next message to send.</returns>
        internal DsToSendEnum GetNextMemSegmentToSend(out RequestTypeEnum Action, out MemSegment Packet)
        {
            if (_CancelToken.IsCancellationRequested)
            {
                Action = RequestTypeEnum.ReadMem;
                Packet = null;
                return DsToSendEnum.Cancelled;
            }

            // ............No communication yet.............
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.NoWorkDone)
            {
                return GetMemSegment(CheckList.RepeatEnum.RwMsgSent, CheckList.StatusEnum.RWSent, out Action, out Packet);
            }

            // ............Pending Reply.............
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.RWSent)
            {
                // Retries while fewer than _RwAttempts sends have been made. Example: with
                // _RwAttempts = 3, sends 1 to 3 are made and the fourth call aborts.
                if (_Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.RwMsgSent] < this._RwAttempts)
                {
                    return GetMemSegment(CheckList.RepeatEnum.RwMsgSent, CheckList.StatusEnum.RWSent, out Action, out Packet);
                }
                else
                {
                    // Abort after checking if we have the capabilty to carry about after a fail.
                    return AbortMessage(out Action, out Packet);
                }
            }

            // ..........RW Reply has been recieved.............
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.RWReply)
            {
                //  (only write messages need verifying)
                if (this._Request.Type != RequestTypeEnum.WriteMem)
                {
                    // Transition to next Ds or report we have finished.
                    return DsTransition(out Action, out Packet);
                }

                // Carry out verify read.
                return GetMemSegment(CheckList.RepeatEnum.VerifyReadSent, CheckList.StatusEnum.VerifySent, out Action, out Packet);
            }

            // ..........Pending Verify reply.............
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.VerifySent)
            {
                // Pending verify reads are limited by the verify-read counter.
                if (_Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.VerifyReadSent] < this._RwAttempts)
                {
                    return GetMemSegment(CheckList.RepeatEnum.VerifyReadSent, CheckList.StatusEnum.VerifySent, out Action, out Packet);
                }
                else
                {
                    // Abort after checking if we have the capabilty to carry about after a fail.
                    return AbortMessage(out Action, out Packet);
                }
            }

            // ............Verify data is correct.............
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.Verified)
            {
                return DsTransition(out Action, out Packet);
            }

            // .............Verification failed.................
            if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.Invalid)
            {
                // Start the process again, as long as we havent reached the verify retry limit
                if (_Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.Verified] < this._VerifyAttempts)
                {
                    // Reset the read write count
                    _Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.RwMsgSent] = 1;
                    // Verify reads are counted again from zero.
                    _Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.VerifyReadSent] = 0;
                    // Sends the write again, putting the segment back into the RWSent state.
                    return GetMemSegment(CheckList.RepeatEnum.Verified, CheckList.StatusEnum.RWSent, out Action, out Packet);
                }
                else
                {
                    // Abort after checking if we have the capabilty to carry about after a fail.
                    return AbortMessage(out Action, out Packet);
                }
            }


            // Something has gone wrong.
            // Tried to many times abort....
            Action = RequestTypeEnum.ReadMem;
            Packet = null;
            // Reached from the Giveup state, or from any unexpected state.
            return DsToSendEnum.ExceededTries;
        }

        /// <summary>
        /// Process recieved data 
        /// </summary>
        internal void ProcessRecievedDataSegment(DataSegment dsToStore)
        {
            if (_Request.Type == RequestTypeEnum.ReadMem)
            {
                // Populated the current Data segment and move on
                _Request.Data[_DataSeqPos].Data.Bytes = dsToStore.Bytes;

                _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.RWReply;
            }
            
            // Intercept any write messages
            else if(_Request.Type == RequestTypeEnum.WriteMem)
            {
                // Is it a response from our write message?
                if (_Chklist[_DataSeqPos].Status == CheckList.StatusEnum.RWSent)
                {
                    _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.RWReply;
                    return;
                }

                // Must be the device information to verify and memory spaces must be identical. If so then flag as verified.
                bool IsEqual = _Request.Data[_DataSeqPos].Data.IsEqual(dsToStore);


                if (IsEqual)
                {
                    _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.Verified;
                }
                else
                {
                    _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.Invalid;
                }
            }
            
            // All else should not occur.
            else
            {
                _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.RWReply;
            }
        }

        /// <summary>
        /// Reset, start the request from the start of the current DataSegment
        /// </summary>
        internal void StartOver()
        {
            // Rewinds only the current segment; segments already finished are not sent again.
            _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.NoWorkDone;
            _Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.RwMsgSent] = 0;
            _Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.VerifyReadSent] = 0;
            _Chklist[_DataSeqPos].Repeat[(int)CheckList.RepeatEnum.Verified] = 0;
        }

        //............................. Privates.................... 

        /// <summary>
        /// Move on to next DS or report that message has completed.
        /// </summary>
        private DsToSendEnum DsTransition(out RequestTypeEnum Action, out MemSegment Ms)
        {
            // Is there more Ds to send?
            if (_Request.Data == null || _DataSeqPos >= (_Request.Data.Count() - 1))
            {
                Action = _Request.Type;
                Ms = null;
                return DsToSendEnum.DsNotAvailable;
            }
            else
            {
                _DataSeqPos++;
                return this.GetMemSegment(CheckList.RepeatEnum.RwMsgSent, CheckList.StatusEnum.RWSent, out Action, out Ms);
            }
        }

        /// <summary>
        /// Aborts the request
        /// </summary>
        private DsToSendEnum AbortMessage(out RequestTypeEnum Action, out MemSegment Ms)
        {
            // Give Up.....
            _Chklist[_DataSeqPos].Status = CheckList.StatusEnum.Giveup;
            Action = _Request.Type;
            Ms = null;
            return DsToSendEnum.ExceededTries;
        }

        /// <summary>
        /// Gest the memory segment to send.
        /// </summary>
        /// <param name="CounterToInc"></param>
        /// <param name="CheckListStatus"></param>
        /// <param name="Ms"></param>
        /// <returns></returns>
        private DsToSendEnum GetMemSegment(CheckList.RepeatEnum CounterToInc, CheckList.StatusEnum CheckListStatus, out RequestTypeEnum Action, out MemSegment Ms)
        {
            // Update checklist that message has been sent.
            _Chklist[_DataSeqPos].Repeat[(int)CounterToInc]++;
            _Chklist[_DataSeqPos].Status = CheckListStatus;

            // What are we sending. A read. A write is always for read or rw only.
            if (CheckListStatus == CheckList.StatusEnum.VerifySent)
            {
                Action = RequestTypeEnum.ReadMem;
            }
            else
            {
                Action = _Request.Type;
            }

            // Notify caller that DataSegment is available.
            // Get next ms to send, check that there is a DS to send.
            if (_Request.Data == null || _Request.Data.Count() == 0)
            {
                // This occurs when requesting a dfu or reset, nothing to send, its just a message event.
                Ms = null;
            }
            else
            {
                Ms = _Request.Data[_DataSeqPos];
            }
            
            return DsToSendEnum.DsAvailable;
        }
    }
}

/*
 * Holds one outgoing byte message and collects the bytes received for it. Callers append incoming
 * chunks with AddToResponse, and the subclass's CheckResponseComplete decides whether the reply is
 * finished. ClearResponse empties the collected bytes so the same job can be sent again. Any
 * negative timeout is stored as ToutInfinite.
 */
using System;
using System.Collections.Generic;

namespace TLOEditor.Communication
{
    public abstract class ComJob
    {
        public const int ToutInfinite = -1;
        public const int ToutNoResponse = 0;

        private List<byte> _response = new List<byte>();
        private int _responseToutms;

        public ComJob(byte[] data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.Data = data;
            // By default no response is waited for.
            this.ResponseToutms = ToutNoResponse;
            this.ResponseErr = "";
        }       

        public abstract bool CheckResponseComplete();

        public void AddToResponse(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            _response.AddRange(buffer);
        } 

        public byte[] Data
        {
            get;
            private set;
        }

        public byte[] Response
        {
            // Builds a new array on every read, so a caller's copy does not change when later
            // chunks are added.
            get { return _response.ToArray(); }
        }
        
        public int ResponseToutms
        {
            get
            {
                return _responseToutms;
            }
            set
            {
                // Folds every negative timeout, for example -5, into ToutInfinite (-1).
                if(value < 0)
                {
                    value = ToutInfinite;
                }
                _responseToutms = value;
            }
        }

        public string ResponseErr
        {
            get;
            protected set;
        }

        public virtual void ClearResponse()
        {
            _response.Clear();
        }
    }
}

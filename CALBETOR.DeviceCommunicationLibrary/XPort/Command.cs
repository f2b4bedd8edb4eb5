/*
 * Base for XPort packets, which all begin with a 4-byte header: a zero byte, a reboot flag,
 * another zero byte and the command code. Subclasses set Length, CommandCode and RebootDevice in
 * their constructors, then extend GetBytesList and BuildFromBytes to append or read their payload
 * after the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public abstract class Command {
        protected const int CommandLength = 4;
        public int Length { get; protected set; }

        public bool RebootDevice { get; protected set; }
        public byte CommandCode { get; protected set; }

        /// <summary>
        /// Return a new list which is completely independant of the original object 
        /// </summary>
        public virtual List<byte> GetBytesList() {
            // Length only sets the starting capacity; the base header is exactly four bytes, and
            // byte 1 is 1 when RebootDevice is true.
            return new List<byte>(Length) 
            {
                0,

                (byte)(RebootDevice ? 1 : 0),
                0,

                CommandCode
            };
        }

        public byte[] GetBytes() {
            return GetBytesList().ToArray();
        }

        /// <summary>
        /// Checks that the whole command fits (Length, which includes any payload), then that byte
        /// 3 matches this type's code. It returns the end of the header so overrides read their
        /// payload from there, e.g. offset 10 returns 14.
        /// </summary>
        public virtual int BuildFromBytes(byte[] data, int iOffset = 0) {
            CheckForSufficientDataLength(data, iOffset, Length);

            if (data[iOffset + 3] != this.CommandCode) {
                throw new XPortException("Invalid command code.");
            }

            return iOffset + CommandLength;
        }

        protected void CheckForSufficientDataLength(byte[] data, int iOffset, int iMinDataSize = 1) {
            if (data == null) {
                throw new ArgumentNullException("data", "Command.CheckForSufficientDataLength: data is null");
            }

            if (data.Length < (iOffset + iMinDataSize)) {
                throw new ArgumentException("Command.CheckForSufficientDataLength: Insufficient Data Length");
            }

            if (iOffset < 0 || iMinDataSize < 0) {
                throw new ArgumentOutOfRangeException("iOffset", "Command.CheckForSufficientDataLength: iOffset and iMinDataSize must be greater than zero.");
            }
        }
    }
}

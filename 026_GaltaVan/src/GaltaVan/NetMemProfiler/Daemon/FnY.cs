/*
 * Packs a profiling session's header into a fixed 10-byte record and unpacks it again. One
 * constructor takes the values directly and turns the start date into whole days since
 * daemonStartTime. The other reads a 10-byte array and rejects any other length or any version
 * other than headerVersion. GetData writes the fields back in the same bit layout, low byte first.
 * GetFullData appends the trimmed, lowercased UTF-8 name with no length prefix, so a reader must
 * split off the first Size bytes before calling the byte constructor.
 */
using System;
using System.Text;

namespace GaltaVan.NetMemProfiler.Daemon
{
    /// <summary>
    /// Defines the basic information about a profiling session.
    /// </summary>
    internal sealed class FnY {
        /// <summary>
        /// Eight bytes hold the packed ids and start time, and two bytes hold the version, mode and
        /// status.
        /// </summary>
        public const int Size = 10;
        public const int ApplicationNameSize = 40;
        /// <summary>
        /// Largest value of the 5-bit id field (2^5-1), which the decoder also uses as the id mask.
        /// </summary>
        public const int MaxId = 31;
        /// <summary>
        /// Largest value of the 12-bit application id field (2^12-1), used as its mask when
        /// decoding.
        /// </summary>
        public const int MaxApplicationId = 4095;

        // The first 8 bytes hold the id (bits 0-4), the application id
        // (bits 5-16), the start time (bits 17-32) and the session id (bits 33-58).
        // The last 2 bytes hold the header version (bits 0-2), the profiling
        // mode (bits 3-8) and the session status (bits 9-11).
        private const byte headerVersion = 1;
        private const int headerVersionShift = 0;
        private const int headerVersionSize = 3;
        /// <summary>
        /// Each mask is 2^size-1, so 7 keeps the low 3 bits once the field has been shifted down.
        /// </summary>
        private const int headerVersionMask = 7;

        private const int idShift = 0;
        private const int idSize = 5;

        private const int applicationIdShift = 5;
        private const int applicationIdSize = 12;

        private const int startTimeShift = 17;
        private const int startTimeSize = 16;
        private const int startTimeMask = 65535;

        private const int sessionIdShift = 33;
        private const int sessionIdSize = 26;
        /// <summary>
        /// 2^26-1, keeping the 26 session id bits.
        /// </summary>
        private const int sessionIdMask = 67108863;

        private const int profilingModeShift = 3;
        private const int profilingModeSize = 6;
        private const int profilingModeMask = 63;

        private const int sessionStatusShift = 9;
        private const int sessionStatusSize = 3;
        private const int sessionStatusMask = 7;

        /// <summary>
        /// The reference date from which the start time is measured in days.
        /// </summary>
        public static readonly DateTime daemonStartTime = new DateTime(2000, 1, 1);

        private readonly string name;
        private readonly int id;
        private readonly ApplicationProfileMode profilingMode;
        private readonly ProfilerSessionStatus sessionStatus;
        private readonly int sessionId;
        private readonly int applicationId;
        private readonly int startTime;

        public FnY(string name, ApplicationProfileMode profilingMode, ProfilerSessionStatus sessionStatus, int id, int sessionId, int applicationId, DateTime startDate) {
            this.id = id;
            this.name = name;
            this.profilingMode = profilingMode;
            this.sessionStatus = sessionStatus;
            this.applicationId = applicationId;
            this.sessionId = sessionId;
            // Ceiling rounds any part of a day up: a start 1.5 days after daemonStartTime is
            // stored as 2, and a start exactly on it is stored as 0.
            this.startTime = (int)Math.Ceiling(( startDate - daemonStartTime ).TotalDays);
        }

        public FnY(string name, byte[] data) {
            if(data == null) {
                throw new ArgumentNullException("data");
            }
            // Only the bare header is accepted, so any name bytes that GetFullData appended must
            // be cut off first and passed as name.
            if(data.Length != Size) {
                throw new ArgumentException("Ex6jGz: Invalid application profiling session header length.", "data");
            }

            // Combine the 8 bytes to one 64 bit value;
            ulong start = ( (ulong)data[0] ) + ( ( (ulong)data[1] ) << 8 ) + ( ( (ulong)data[2] ) << 16 )
                + ( ( (ulong)data[3] ) << 24 ) + ( ( (ulong)data[4] ) << 32 ) + ( ( (ulong)data[5] ) << ( 32 + 8 ) )
                + ( ( (ulong)data[6] ) << ( 32 + 16 ) ) + ( ( (ulong)data[7] ) << ( 32 + 24 ) );

            // Bytes 8 and 9 form the 16-bit mode word, low byte first, matching the order GetData
            // writes.
            uint mode = ( (uint)data[8] ) + ( ( (uint)data[9] ) << 8 );

            // Read the 3-bit version from bits 0-2
            int version = (int)( mode & headerVersionMask );
            // The version is checked before any field is decoded, so a header with a different
            // version never produces an object.
            if(version != headerVersion) {
                throw new ArgumentException("SAbrv3: Invalid database version.", "data");
            }

            // Each field is shifted down to bit 0 and then masked to its width.
            this.profilingMode = (ApplicationProfileMode)(byte)( ( mode >> profilingModeShift ) & profilingModeMask );
            this.sessionStatus = (ProfilerSessionStatus)(short)( ( mode >> sessionStatusShift ) & sessionStatusMask );
            // GetFullData saves the name lowercased, so a name read back from those bytes can
            // differ in case from the one first given.
            this.name = ( name ?? string.Empty ).Trim();

            // For example, a first byte of 37 followed by a zero byte gives id 37 & 31 = 5 and
            // application id 37 >> 5 = 1.
            this.id = (int)( start & MaxId );
            // Because >> binds tighter than &, the value is shifted before it is masked.
            this.applicationId = (int)( start >> applicationIdShift & MaxApplicationId );
            this.sessionId = (int)( start >> sessionIdShift & sessionIdMask );
            this.startTime = (int)( start >> startTimeShift & startTimeMask );
        }

        public byte[] GetFullData() {
            byte[] data = GetData();
            // A null or empty name gives just the 10-byte header.
            if(string.IsNullOrEmpty(name)) {
                return data;
            }
            else {
                // Because of the trimming and lowercasing, names that differ only in case or
                // surrounding spaces are saved as the same bytes.
                string nameToSave = name.Trim().ToLowerInvariant();
                byte[] utf8Name = new UTF8Encoding().GetBytes(nameToSave);

                byte[] fullData = new byte[data.Length + utf8Name.Length];
                data.CopyTo(fullData, 0);
                utf8Name.CopyTo(fullData, data.Length);
                return fullData;
            }
        }

        public byte[] GetData() {
            // Fields are ORed in without masking, so each value must already fit its field's width
            // or its extra bits land in the neighbouring field.
            ulong start = 0;
            start |= (ulong)id;
            start |= ( ( (ulong)startTime ) << startTimeShift );
            start |= ( ( (ulong)applicationId ) << applicationIdShift );
            start |= ( ( (ulong)sessionId ) << sessionIdShift );

            ushort mode = 0;
            mode |= headerVersion; // Put the version bits in position 0-2.
            mode |= (ushort)( ( (byte)profilingMode ) << profilingModeShift );
            // Example: profiling mode 2 and status 1 give 1 | 2<<3 | 1<<9 = 529, which is stored
            // as data[8] = 17 and data[9] = 2.
            mode |= (ushort)( ( (ushort)(short)sessionStatus ) << sessionStatusShift );

            byte[] data = new byte[Size];
            // Little-endian order, the same order the byte constructor reads back.
            data[0] = (byte)start;
            data[1] = (byte)( start >> 8 );
            data[2] = (byte)( start >> 16 );
            data[3] = (byte)( start >> 24 );
            data[4] = (byte)( start >> ( 32 + 0 ) );
            data[5] = (byte)( start >> ( 32 + 8 ) );
            data[6] = (byte)( start >> ( 32 + 16 ) );
            data[7] = (byte)( start >> ( 32 + 24 ) );

            data[8] = (byte)mode;
            data[9] = (byte)( mode >> 8 );

            return data;
        }

        public String ApplicationName { get { return name; } }

        public int Id { get { return id; } }

        /// <summary>
        /// Gets the profiling mode used in the session.
        /// </summary>
        public ApplicationProfileMode ProfilingMode { get { return profilingMode; } }

        /// <summary>
        /// The id of this session
        /// </summary>
        public int SessionId { get { return sessionId; } }

        public int ApplicationId { get { return applicationId; } }

        /// <summary>
        /// Returns the time that the session was started as days since 1-1 2000.
        /// </summary>
        public int StartTime { get { return startTime; } }

        public ProfilerSessionStatus SessionStatus { get { return sessionStatus; } }
    }
}

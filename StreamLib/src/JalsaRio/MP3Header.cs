/*
 * Decodes a 32-bit MPEG audio frame header held in an int. Plain getters shift and mask out each
 * bit field. Derived getters combine those fields with lookup tables to give version, sample rate,
 * bit rate, frame length and samples per frame. The derived getters expect a header that passed
 * isValidHeader, since rejected field values land on -1 entries or past a table's end.
 */
using System;

namespace JalsaRio {
    class MP3Header {
        /// <summary>
        /// Bit rates in kbit/s, 16 per row: row one serves MPEG version 1, row two every other
        /// version.
        /// </summary>
        private static int[] bitRates = new int[] {
            -1, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, -1,
            -1, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, -1
        };
        /// <summary>
        /// Indexed by the raw 2-bit version field, so 3 means version 1 and 0 means 2.5.
        /// </summary>
        private static double[] versions = new double[] {
            2.5, -1,
            2,            // mpeg version 2
            1             // mpeg version 1

        };
        private static int[] samplingRates = new int[] {
            44100, // 44.1kHz
            48000, // 48kHz
            32000 // 32kHz

        };

        internal const int MP3_DECODED_FRAME_SIZE = 1152;
        
        private static readonly int[,] samplesPerFrame = new int[,] { { 384, 1152, 1152 }, { 384, 1152, 576 } };

        public static bool isValidHeader(int headerBits) {
            // Rejecting reserved or unsupported values here keeps the other getters off the -1
            // table entries and inside array bounds.
            return
                ((getFrameSync(headerBits) & 0x07FF) == 2047) && // 11 bits - Frame sync
                ((getVersionIndex(headerBits) & 0x3) != 1) && // 2 bits - MPEG Audio version ID
                ((getLayerIndex(headerBits) & 0x3) != 0) && // 2 bits - Layer description (reserved value not allowed)
                ((getBitRateIndex(headerBits) & 0xf) != 0) && // bit rate
                ((getBitRateIndex(headerBits) & 0xf) != 15) && // bit rate
                ((getFrequencyIndex(headerBits) & 0x03) != 3) && // 2 bits - Sampling Rate Frequency Index
                ((getEmphasisIndex(headerBits) & 0x03) != 2); // 2 bits - Emphasis  (we don't support emphasis = 2)
        }

        public static int getFrameSync(int headerBits) {
            // On a negative int the shift fills with ones, so the mask keeps just the 11 sync
            // bits.
            return (headerBits >> 21) & 2047;
        }

        public static int getVersionIndex(int headerBits) {
            return (headerBits >> 19) & 3;
        }

        public static int getLayerIndex(int headerBits) {
            return (headerBits >> 17) & 3;
        }

        public static int getBitRateIndex(int headerBits) {
            return (headerBits >> 12) & 15;
        }

        public static int getFrequencyIndex(int headerBits) {
            return (headerBits >> 10) & 3;
        }

        public static int getPaddingBit(int headerBits) {
            return (headerBits >> 9) & 1;
        }

        public static int getModeIndex(int headerBits) {
            return (headerBits >> 6) & 3;
        }

        public static int getEmphasisIndex(int headerBits) {
            return headerBits & 3;
        }

        public static int getNumChannels(int headerBits) {
            int modeIndex = getModeIndex(headerBits);
            if (modeIndex <= 2) {
                return 2;
            }
            else {
                return 1;
            }
        }

        public static double getMpegVersion(int headerBits) {
            int index = getVersionIndex(headerBits);

            return versions[index];
        }

        public static int getSampleRate(int headerBits) {
            int frequencyIndex = getFrequencyIndex(headerBits);
            int sampleRate = samplingRates[frequencyIndex];
            double mpegVersion = getMpegVersion(headerBits);
            // Example: frequency index 0 gives 44100 Hz, 22050 for version 2 and 11025 for version
            // 2.5.
            int divisionRate = mpegVersion == 2.0 ? 2 : mpegVersion == 2.5 ? 4 : 1;

            sampleRate /= divisionRate;

            return sampleRate;
        }

        public static int getBitRate(int headerBits) {
            double mpegVersion = getMpegVersion(headerBits); ;
            int bitRateIndex = getBitRateIndex(headerBits);

            // Row start is 0 for version 1, else 1 * 32 / 2 = 16; bit rate index 9 under version 1
            // gives 128000.
            int index = (mpegVersion == 1 ? 0 : 1) * bitRates.Length / 2; // integer division

            return bitRates[index + bitRateIndex] * 1000;
        }

        public static int getFrameSize(int headerBits) {
            int paddingBit = getPaddingBit(headerBits);
            int mode = getModeIndex(headerBits);
            double sampleRate = getSampleRate(headerBits);
            double mpegVersion = getMpegVersion(headerBits);
            int bitRate = getBitRate(headerBits);
            // Example: version 1 at 128000 bit/s and 44100 Hz gives 144 * 128000 / 44100 = 417.96,
            // truncated to 417, plus the padding bit.
            return ((int)((mpegVersion == 1 ? 144 : 72) * bitRate / sampleRate)) + paddingBit;
        }

        public static int getSamplesInFrame(int headerBits) {
            // Row 0 is used for version index 3, else row 1; the column is 3 minus the layer
            // index, so layer index 3 gives 384.
            return samplesPerFrame[getVersionIndex(headerBits) == 3 ? 0 : 1, 3 - getLayerIndex(headerBits)];
        }
    }
}

using System;
using System.IO;

namespace JalsaRio {
    public static class MP3StreamExtensions {
        public delegate void NextFrameCallbackDelegate(int headerBits, int amtAdvanced);

        /// <summary>
        /// Reads the stream one byte at a time until the last four bytes read form a valid MP3 frame
        /// header, then calls back with the header bits and the number of bytes advanced.
        /// On failure or end of stream the callback receives -1, -1.
        /// </summary>
        public static void TryAdvanceToNextFrameAsync(this Stream stream, NextFrameCallbackDelegate resultCallback) {
            byte[] buf = new byte[1];
            // Shifting left pushes older bytes out of the int, so it always holds the last four
            // bytes read.
            int headerBits = 0;
            int amtAdvanced = 0;
            Action read = null;
            read = () => {
                try {
                    stream.BeginRead(buf, 0, 1, (ar) => {
                        int amtRead;
                        try {
                            amtRead = stream.EndRead(ar);
                        } catch(MaxRetriesExceededException) {
                            resultCallback(-1, -1);
                            return;
                        } catch(NullReferenceException) {
                            resultCallback(-1, -1);
                            return;
                        } catch(IOException) {
                            resultCallback(-1, -1);
                            return;
                        } catch (ObjectDisposedException) {
                            resultCallback(-1, -1);
                            return;
                        }
                        // A zero-byte read means end of stream and is reported as failure.
                        if (amtRead != 1) {
                            resultCallback(-1, -1);
                            return;
                        }
                        byte b = buf[0];
                        amtAdvanced++;
                        headerBits = (headerBits << 8) + b;
                        if (MP3Header.isValidHeader(headerBits)) {
                            resultCallback(headerBits, amtAdvanced);
                            return;
                        }

                        // Call read as async. Calling it synchronously causes a
                        // StackOverflowException because we gain a new stackframe for
                        // each byte skipped.
                        if (ar.CompletedSynchronously) {
                            // When the read finished synchronously, the next read is started on a
                            // thread-pool thread, so that each byte skipped does not add another
                            // stack frame.
                            read.BeginInvoke(read.EndInvoke, null);
                        } else {
                            read();
                        }

                        return;
                    }, null);
                }
                catch(Exception) {
                    // BeginRead can throw before any callback is set up, so the failure is
                    // reported here instead.
                    resultCallback(-1, -1);
                }
            };
            read();
        }
    }
}

/*
 * Decodes a binary device log into coloured, optionally filtered text lines in a RichTextBox.
 * DecodeLog reads a little-endian header and checks a fixed check value. It then loads a table of
 * numbered text notes into the shared Notes dictionary and rotates the event area by a shift given
 * in the header. It walks that area as a stream of flagged 16-bit event words, turning each into a
 * time-stamped line. Durations come from ElapsedTimer marks, which DecodeLog resets along with the
 * notes and tick count at its start, so these statics hold state for one decode only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

internal static class LogDecoder
{
    /// <summary>
    /// Counts 0x1 events within one decode; each such event sets the absolute log time from it, and
    /// it is zeroed at the start of every DecodeLog call.
    /// </summary>
    private static int _mTickCount = 0;
    /// <summary>
    /// Note text keyed by the low 12 bits of each note-table index; filled by
    /// ProcessRalleTraLogPayload and read by GetNoteWithIndex.
    /// </summary>
    private static readonly Dictionary<int, string> Notes = new Dictionary<int, string>();

    /// <summary>
    /// content holds the whole log file; a decoded line is appended only if it contains at least
    /// one of the filters strings.
    /// </summary>
    public static void DecodeLog(RichTextBox logFile, string logFileName, string[] filters, byte[] content)
    {
        // Counts every event word whose flag bit is set, including a last event that is then found
        // cut off.
        int i = 0;
        logFile.SelectAll();
        logFile.Clear();
        int localFilteredNoteCount = 0;
        // All three statics outlive the call, so they are cleared here; otherwise a second decode
        // would carry over tick-based time and stale marks, and re-adding the same note indexes
        // would make Dictionary.Add throw.
        _mTickCount = 0;
        Notes.Clear();
        ElapsedTimer.ResetMarks();

        // Header fields are little-endian at fixed byte offsets: payload offset at 0, version at
        // 2, padding at 4, check value at 8, payload size at 12, shift at 14, note record count at
        // 16 and note record size at 18.
        var ralleTraLogPayloadOffset = ReadUInt16(content, 0);
        var ralleTraLogVersion = ReadByte(content, 2);
        var ralleTraLogPadding = ReadUInt16(content, 4);
        var ralleTraLogCheckValue = ReadUInt32(content, 8);
        var ralleTraLogPayloadSize = ReadUInt16(content, 12);
        var ralleTraLogPayloadShift = ReadUInt16(content, 14);
        var ralleTraLogRecordCount = ReadUInt16(content, 16);
        var ralleTraLogRecordSize = ReadUInt16(content, 18);

        // A file whose 32-bit word at offset 8 differs from this constant is rejected before
        // anything else is read.
        if (ralleTraLogCheckValue != 0xDEADBEEF)
        {
            throw new CalibrationException("Log file check value wrong -> wrong log file format?");
        }

        // The note table starts right after the 20-byte header; each record is a 2-byte index
        // followed by record-size bytes of text, so 3 records of 32 bytes take 3 * 34 = 102 bytes.
        var ralleTraLogPayload = ReadBytes(content, 20, ralleTraLogRecordCount * (ralleTraLogRecordSize + 2));
        ProcessRalleTraLogPayload(ralleTraLogPayload, ralleTraLogRecordCount, ralleTraLogRecordSize);
        // The event area is copied from its own header offset, not from where the note table ends,
        // and is then rotated so decoding can start at byte 0.
        var ralleTraLogBinary = ReadBytes(content, ralleTraLogPayloadOffset, ralleTraLogPayloadSize);
        ralleTraLogBinary = ShiftContents(ralleTraLogBinary, ralleTraLogPayloadShift);
        // One time-offset tick lasts 256 / 150000000 s, about 1.7067 microseconds; cpuSpeed is
        // used only for the 0x1 tick counter, where each tick adds 1/200 s.
        double logClockHz = 1.5E+08;
        var clockDivider = 256;
        var cpuSpeed = 200;
        var ralleTraLogTimeBase = 1.0 / logClockHz * clockDivider;
        var offset = 0;
        double ralleTraLogTime = 0;
        double ralleTraLogTimePrevious = 0;
        var localNoiseCount = 0;
        var localRawCount = 0;
        var localCloneFilterCount = 0;
        var localAvCount = 0;

        // A flagged word starts an event made of that word, a second event-code word and then
        // either 32-bit data entries or a note string.
        while (offset < ralleTraLogPayloadSize)
        {
            var ralleTraLogEventWithOffset = ReadUInt16(ralleTraLogBinary, offset);

            // Words without bit 15 are stepped over two bytes at a time, so decoding resumes at
            // the next word that carries the flag.
            if ((ralleTraLogEventWithOffset & 0x8000) == 0) // Plausibility check for Event flag
            {
                offset += 2;
            }
            else
            {
                i++;
                // Layout of the event word: bit 15 is the flag, bits 12 to 14 the data entry
                // count, bits 0 to 11 the time offset in ticks. For 0xA123 the count is 2 and the
                // offset is 0x123 = 291 ticks, about 0.497 ms.
                ralleTraLogEventWithOffset &= 0x7FFF;
                var ralleTraLogDataEntryCount = (ushort)(ralleTraLogEventWithOffset >> 12);
                ralleTraLogEventWithOffset &= 0x0FFF;

                offset += 2;
                // The check covers the event-code word plus count * 4 bytes of entries. A count of
                // 7 means a zero-terminated note follows whose length is not known yet, so only
                // the code word is checked here and the note loop checks its own bound.
                if (offset + 2 + (ralleTraLogDataEntryCount == 7 ? 0 : ralleTraLogDataEntryCount * 4) > ralleTraLogPayloadSize)
                {
                    break; // the last event is cut off at the end of the log
                }
                var ralleTraLogEvent = ReadUInt16(ralleTraLogBinary, offset);
                ushort ralleTraLogEventNoteIndex = 0;

                // A code with a nonzero top nibble carries a channel or note index in its low 12
                // bits, so 0x3005 becomes event 0x3000 with index 5; codes below 0x1000, such as
                // 0x1 or 0x11F, are used whole.
                if ((ralleTraLogEvent & 0xF000) > 0)
                {
                    ralleTraLogEventNoteIndex = (ushort)(ralleTraLogEvent & 0x0FFF);
                    ralleTraLogEvent &= 0xF000;
                }

                offset += 2;

                var ralleTraLogData = new List<uint>();
                var ralleTraLogNote = "";
                var ralleTraLogNoteFinish = false;

                switch (ralleTraLogDataEntryCount)
                {
                    // Each note word is read little-endian and its high byte is taken before its
                    // low byte, so stored bytes 0x42, 0x41 give "AB"; the first zero byte, or the
                    // end of the event area, ends the note.
                    case 0x7: // find the payload date
                        while (!ralleTraLogNoteFinish && offset + 2 <= ralleTraLogPayloadSize)
                        {
                            var character = ReadUInt16(ralleTraLogBinary, offset);
                            offset += 2;
                            var character1 = (byte)(character >> 8);

                            if (character1 != 0)
                            {
                                ralleTraLogNote += ((char)character1).ToString();
                            }
                            else
                            {
                                ralleTraLogNoteFinish = true;
                            }
                            character1 = (byte)character;

                            if (character1 != 0 && !ralleTraLogNoteFinish)
                            {
                                ralleTraLogNote += ((char)character1).ToString();
                            }
                            else
                            {
                                ralleTraLogNoteFinish = true;
                            }
                        }
                        break;
                    default:
                        {
                            // Entries are 32-bit little-endian values read back to back; the
                            // switch below reads only the first entry, for the events that use
                            // one.
                            for (var j = 0; j < ralleTraLogDataEntryCount; j++)
                            {
                                ralleTraLogData.Add(ReadUInt32(ralleTraLogBinary, offset));
                                offset += 4;
                            }
                            break;
                        }
                }

                // Time is cumulative: each event adds its 12-bit offset times the tick length, so
                // the printed delta is this event's own offset. Example: 291 ticks after 1.000000
                // s gives 1.000497 s and a delta of 000.497 ms.
                var ralleTraLogTimeDelta = ralleTraLogEventWithOffset * ralleTraLogTimeBase;
                ralleTraLogTimePrevious = ralleTraLogTime;
                ralleTraLogTime += ralleTraLogTimeDelta;
                var ralleTraLogTimePassed = ralleTraLogTime - ralleTraLogTimePrevious;
                var ralleTraLogNewLine = "";
                var ralleTraLogColor = System.Drawing.Color.White;
                // The prefix shows absolute time in seconds and the event's delta in milliseconds,
                // each to three decimals; it is built before the switch, so a time change made
                // inside a case shows only on later lines.
                var ralleTraLogTimingInfo = string.Format("[{0:0000.000}] {1:000.000}, ", ralleTraLogTime,
                    ralleTraLogTimePassed * 1000);

                // Codes 0x1000 to 0xA000 name an indexed channel or event and look up its note;
                // 0x1 and the 0x100 to 0x1FF codes report DSP stages, many with a duration taken
                // from an ElapsedTimer mark.
                switch (ralleTraLogEvent)
                {
                    // ADC Channel Event
                    case 0x1000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Channel {0} -> {1}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex));
                        ralleTraLogColor = System.Drawing.Color.LightGreen;
                        break;
                    case 0x2000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Channel {0} -> {1}, Line {2} -> {3}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0], ralleTraLogData[0] + 1);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    case 0x3000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Connecting ADC Channel {0} to Buffer -> {1}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex));
                        ralleTraLogColor = System.Drawing.Color.Red;
                        break;
                    case 0x4000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Connecting ADC Channel {0} to Buffer -> {1}, Line {2} -> {3}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0], ralleTraLogData[0] - 1);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    case 0x5000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Disconnecting ADC Channel {0} from Buffer -> {1}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex)); ralleTraLogColor = System.Drawing.Color.Red;
                        break;
                    case 0x6000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Disconnected ADC Channel {0} from Buffer -> {1}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex));
                        ralleTraLogColor = System.Drawing.Color.LightGreen;
                        break;
                    case 0x7000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Readback ADC Channel {0} to Buffer -> {1}, Value {2}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0]);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    case 0x8000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Readback ADC Channel {0} to Buffer -> {1}, Line {2}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0]);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    case 0x9000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Event {0} -> {1}, Line {2} -> {3}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0], ralleTraLogData[0] + 1);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    case 0xA000:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> Event {0} -> {1}, Line {2} <- {3}",
                            ralleTraLogEventNoteIndex, GetNoteWithIndex(ralleTraLogEventNoteIndex), ralleTraLogData[0], ralleTraLogData[0] - 1);
                        ralleTraLogColor = System.Drawing.Color.LightBlue;
                        break;
                    // The tick event resets the absolute time to tick count / 200 s, so the third
                    // tick sets 0.015 s and later offsets accumulate from there; DSP-Process is
                    // the time since the previous tick, 5 ms between consecutive ticks and 0 for
                    // the first.
                    case 0x1:
                        _mTickCount++;
                        ralleTraLogTime = _mTickCount / (double)cpuSpeed;
                        ralleTraLogNewLine = ralleTraLogTimingInfo + string.Format(
                            "ADC-> DSP9: ({0}), DSP-Process:{1}", ralleTraLogData[0], (ElapsedTimer.MarkDelta(0x1, ralleTraLogTime) * 1000).ToString("F5"));
                        ralleTraLogColor = System.Drawing.Color.GreenYellow;
                        break;
                    case 0x100:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "AddrValue RAW (new)";
                        ralleTraLogColor = System.Drawing.Color.White;
                        break;
                    // This event first refreshes mark 0x10B, so the following 0x10B reports the
                    // time since this event, while this line reports the time since the previous
                    // 0x10A. The same pattern links 0x10C to 0x10D, 0x11B to 0x11C and 0x11D to
                    // 0x11E.
                    case 0x10A:
                        ElapsedTimer.MarkDelta(0x10B, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 calc RAW (AddrValue): " +
                                          (ElapsedTimer.MarkDelta(0x10A, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightYellow;
                        break;
                    case 0x10B:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 calc AVG (AddrValue): " +
                                          (ElapsedTimer.MarkDelta(0x10B, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightYellow;
                        break;
                    case 0x10C:
                        ElapsedTimer.MarkDelta(0x10D, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 calc AVGV (AddrValue): " +
                                          (ElapsedTimer.MarkDelta(0x10C, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightYellow;
                        break;
                    case 0x10D:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc SINE (AddrValue): " +
                                          (ElapsedTimer.MarkDelta(0x10D, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightYellow;
                        break;
                    // Codes 0x10F to 0x114 all read mark 0x10F, so each reports the time since
                    // whichever of them came last, and the first one seen reports 0.
                    case 0x10F:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc SYNC2 (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    case 0x110:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc WAVE (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    case 0x111:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc Filter (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    case 0x112:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc ANA (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    case 0x113:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc FFT (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    case 0x114:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc AVPU (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x10F, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.AliceBlue;
                        break;
                    // RAW, CLAN and SYNC are timed against mark 0x117, set by the AV start event;
                    // NOISE is timed against mark 0x118, set by the CLFI start event. Reading a
                    // mark also moves it to the current time, so a second report measures from the
                    // first report, not from the start.
                    case 0x115:
                        localRawCount++;
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc RAW (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x117, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x116:
                        localNoiseCount++;
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc NOISE (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x118, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x117:
                        // These four counters are bumped before the filter step, so the totals
                        // after the loop include events that the filters hide.
                        localAvCount++;
                        ElapsedTimer.MarkDelta(0x117, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 start AV (AddrValueLOG)";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x118:
                        localCloneFilterCount++;
                        ElapsedTimer.MarkDelta(0x118, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 start CLFI (AddrValueLOG)";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x119:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP2 calc CLAN (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x117, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x11A:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc SYNC (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x117, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x11B:
                        ElapsedTimer.MarkDelta(0x11C, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 calc SYNC (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x11B, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LavenderBlush;
                        break;
                    case 0x11C:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP1 calc SYNC2 (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x11C, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LavenderBlush;
                        break;
                    case 0x11D:
                        ElapsedTimer.MarkDelta(0x11E, ralleTraLogTime);
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc RAWSYNC (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x11D, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LavenderBlush;
                        break;
                    case 0x11E:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 calc AVSYNC (AddrValueLOG): " +
                                          (ElapsedTimer.MarkDelta(0x11E, ralleTraLogTime) * 1000).ToString("F5") + " ms";
                        ralleTraLogColor = System.Drawing.Color.LavenderBlush;
                        break;
                    case 0x11F:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 RAW (AddrValueLOG)";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x120:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> DSP3 AVG (AddrValueLOG)";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x121:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> End";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x122:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> Marker 0x122";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x123:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> Marker 0x123";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x124:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> Marker 0x124";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x125:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> Marker 0x125";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    case 0x126:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> Marker 0x126";
                        ralleTraLogColor = System.Drawing.Color.LightPink;
                        break;
                    // Shows the note read for this event when its data entry count was 7; for any
                    // other count the note is empty.
                    case 0x1FF:
                        ralleTraLogNewLine = ralleTraLogTimingInfo + "DSP-> New Powetr Noise Buffer, switching gen -> " + ralleTraLogNote;
                        ralleTraLogColor = System.Drawing.Color.White;
                        break;
                    // An unknown code is written in red straight away, regardless of the filters,
                    // and its text then also goes through the filter loop below.
                    default:
                        ralleTraLogNewLine = "Unknown event: » " + ralleTraLogEvent.ToString("X");
                        AppendLine(
                            logFile,
                            System.Drawing.Color.Red,
                            ralleTraLogNewLine
                        );
                        break;
                }
                // A matching line is appended once, under the first filter it contains, numbered
                // by a running count of shown lines padded to five characters; with an empty
                // filters array only unknown events and the totals reach the box.
                for (var stringSearchIndex = 0; stringSearchIndex < filters.Length; stringSearchIndex++)
                {
                    if (!ralleTraLogNewLine.Contains(filters[stringSearchIndex])) continue;
                    var index = ++localFilteredNoteCount;
                    {
                        AppendLine(logFile, ralleTraLogColor, index.ToString().PadRight(5) + ralleTraLogNewLine);
                    }
                    break;
                }
            }
        }

        // Totals are written unfiltered after all events have been read.
        AppendLine(logFile, System.Drawing.Color.White, string.Format("Total Records in Log: {0}", i));
        AppendLine(logFile, System.Drawing.Color.White, string.Format("Total NOISE events in Log: {0}", localNoiseCount));
        AppendLine(logFile, System.Drawing.Color.White, string.Format("Total CLFI events in Log: {0}", localCloneFilterCount));
        AppendLine(logFile, System.Drawing.Color.White, string.Format("Total RAW events in Log: {0}", localRawCount));
        AppendLine(logFile, System.Drawing.Color.White, string.Format("Total AV events in Log: {0}", localAvCount));
    }

    /// <summary>
    /// Rotates the buffer left by shift bytes: with 8 bytes and shift 3, the result is bytes 3 to 7
    /// followed by bytes 0 to 2. shift must lie between 0 and the length, or Array.Copy throws.
    /// </summary>
    private static byte[] ShiftContents(byte[] data, int shift)
    {
        var result = new byte[data.Length];
        Array.Copy(data, shift, result, 0, data.Length - shift);
        Array.Copy(data, 0, result, data.Length - shift, shift);
        return result;
    }

    /// <summary>
    /// Little-endian, with the byte at offset least significant, so 78 56 34 12 reads as
    /// 0x12345678; four bytes must remain from offset.
    /// </summary>
    private static uint ReadUInt32(byte[] data, int offset)
    {
        return 0u + data[offset] + ((uint)data[offset + 1] << 8) + ((uint)data[offset + 2] << 16) + ((uint)data[offset + 3] << 24);
    }

    /// <summary>
    /// Same little-endian order over two bytes, so 0x23, 0xA1 reads as 0xA123.
    /// </summary>
    private static ushort ReadUInt16(byte[] data, int offset)
    {
        return (ushort)((ushort)data[offset] + (ushort)(data[offset + 1] << 8));
    }

    private static byte ReadByte(byte[] data, int offset)
    {
        return data[offset];
    }

    /// <summary>
    /// Copies length bytes into a new array; Array.Copy throws if the range runs past the end of
    /// data.
    /// </summary>
    private static byte[] ReadBytes(byte[] data, int offset, int length)
    {
        var result = new byte[length];
        Array.Copy(data, offset, result, 0, length);
        return result;
    }

    /// <summary>
    /// Walks noteCount records, each a 2-byte index followed by bufferLength bytes. It trims
    /// trailing zero bytes from the ASCII text and stores non-empty notes under the index masked to
    /// 12 bits, matching the index taken from event codes. A repeated index makes Dictionary.Add
    /// throw.
    /// </summary>
    private static void ProcessRalleTraLogPayload(byte[] data, int noteCount, int bufferLength)
    {
        var offset = 0;

        for (var i = 0; i < noteCount; i++)
        {
            var content = new byte[bufferLength];

            var noteIndex = ReadUInt16(data, offset);
            offset += 2;
            Array.Copy(data, offset, content, 0, bufferLength);
            offset += bufferLength;
            var characterList = System.Text.Encoding.ASCII.GetString(content).TrimEnd('\x0');

            if (characterList == "") continue;
            Notes.Add(noteIndex & 4095, characterList);
        }
    }

    /// <summary>
    /// Returns "No Note" for any index with no stored note, including records whose text was all
    /// zero bytes.
    /// </summary>
    private static string GetNoteWithIndex(ushort index)
    {
        string value;
        return Notes.TryGetValue(index, out value) ? value : "No Note";
    }

    /// <summary>
    /// Pads each line to 100 characters so the background colour spans a common width, and sets
    /// SelectionBackColor to the given colour before the text is appended.
    /// </summary>
    private static void AppendLine(RichTextBox attachedControl, System.Drawing.Color color, string note)
    {
        note = note.PadRight(100);
        attachedControl.SelectionBackColor = color;
        attachedControl.AppendText(note + Environment.NewLine);
    }
}

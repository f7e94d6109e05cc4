/*
 * Turns the song into 68k assembly source in two parts. The data file holds the tables the replay
 * reads: note periods, segment words, channel arrangements, instrument parameters and waveform
 * generation rows. The code file holds the replay routine, the constants it needs, the archetype
 * period tables and the pacing bytes. Each export makes its own ExportDataBuilder.Build call, so
 * the two files describe the same song only if it does not change between the exports. The raw
 * assembly indexes the data tables by fixed strides, so the layout and entry order written by
 * ExportDataFile have to stay in step with ExportCodeFile.
 */
using System.Text;
using TrickyTracker.Core;

namespace TrickyTracker.Export;

/// <summary>
/// Exports the song as 68k assembly in two files assembled together: the data file, in the layout
/// AsmImporter reads back, and the code file, a replay routine that plays it on an Amiga.
/// </summary>
public static class AsmExporter
{
    // -------------------------------------------------------------------------
    // Data file
    // -------------------------------------------------------------------------

    public static string ExportDataFile()
    {
        var exportData = ExportDataBuilder.Build();
        var sb = new StringBuilder();

        // The seed comes from the song's words, so one song always gets the same quote.
        int seed = 17;
        // unchecked lets the hash wrap on overflow instead of throwing. Words are visited segment
        // by segment in export order, so any change to a segment's words or to their order can
        // change the quote.
        foreach (var segment in exportData.Segments)
        foreach (ushort word in segment.Words)
            seed = unchecked(seed * 31 + word);

        // The round-trip test gets the project name back after import, so this "; Project : " line
        // is part of what the importer reads.
        sb.AppendLine($"; Project : {MusicData.CurrentProjectName}");
        sb.AppendLine($"; {ExportQuotes.GetDeterministic(seed)}");
        sb.AppendLine($"; Compression score : {CompressionMetrics.ComputeCompressionScore()}");
        sb.AppendLine();

        // Periods are stored halved, which is the Paula period of the editor's pitch; the
        // importer doubles them back.
        sb.AppendLine("note_table:");
        // Example: editor period 856 (note 13, C-3) is written as dc.w 428. tt_trigger_row doubles
        // a row's note word to index this table, so entry i sits at byte offset 2*i.
        for (int i = 0; i < exportData.NoteEntries.Count; i++)
        {
            var note = exportData.NoteEntries[i];
            sb.AppendLine($"\tdc.w {note.Period / 2} ; {i} = {note.Name}");
        }
        sb.AppendLine();

        // Two words a row: the export instrument index, then the note table index.
        sb.AppendLine("segments:");
        // Each segment is 16 rows of two words, 64 bytes, which is the stride tt_trigger_row
        // applies to the segment number with lsl #6.
        foreach (var segment in exportData.Segments)
        {
            // Segment 3 gets ";segment_03". The label holds no $, so it adds no words.
            sb.AppendLine($";segment_{segment.SegmentIndex:D2}");
            AppendWords(sb, segment.Words.Select(w => (int)w));
        }
        sb.AppendLine();

        // The importer takes every $hex on these lines, so the comments hold none.
        sb.AppendLine("channel_arrangements:");
        // Channels are written back to back, one word a position, and tt_trigger_row steps
        // ARRANGEMENT_LENGTH*2 bytes from one channel to the next. Each list must therefore hold
        // exactly that many words.
        for (int channel = 0; channel < exportData.ChannelArrangements.Count; channel++)
        {
            sb.AppendLine($"; channel {channel}");
            AppendWords(sb, exportData.ChannelArrangements[channel]);
        }
        sb.AppendLine();

        // The slides are scaled for the replay: pitch in 1/32 Paula periods and volume in steps,
        // both a tick. The importer's conversion (pitch -x / 4, volume x * 4) gives the editor's
        // pitch slide back, and its volume slide only for multiples of 4. Dividing by 4 truncates
        // toward zero, so, as in BinaryExporter, slides of -3 to 3 are kept at -1 or 1.
        sb.AppendLine("instrument_data:");
        // The list is sorted by ExportIndex because tt_trigger_row finds an instrument at
        // instrument word * 8, four words a row. The leading 0 fills offset 0, which the replay
        // never reads.
        foreach (var entry in exportData.InstrumentEntries.OrderBy(e => e.ExportIndex))
        {
            var instrument = entry.Instrument;
            // Example: VolumeSlide -8 gives -2 and PitchSlide 5 gives -20; the importer turns
            // these back into -8 and 5. VolumeSlide -3 gives 0 by division, then -1 from its sign.
            int volumeSlide = instrument.VolumeSlide / 4;
            if (volumeSlide == 0) volumeSlide = Math.Sign(instrument.VolumeSlide);
            sb.AppendLine($"\tdc.w 0,{instrument.Volume},{-instrument.PitchSlide * 4},{volumeSlide} ; {instrument.Name}");
        }
        sb.AppendLine();

        sb.AppendLine("generationData:");
        // tt_init reads these rows one after another and writes row n's waveform to tt_waveforms +
        // n*WAVE_LENGTH, where tt_trigger_row looks for instrument n. The rows must therefore come
        // in ExportIndex order, one per instrument entry. First throws if no instrument entry has
        // the row's ExportIndex.
        foreach (var generation in exportData.GenerationEntries)
        {
            string name = exportData.InstrumentEntries.First(e => e.ExportIndex == generation.ExportIndex).Instrument.Name;
            // Archetypes appear as ARCH_ symbols rather than numbers, and only the code file
            // defines them, so the two files assemble only together.
            sb.AppendLine($"\tdc.w ARCH_{ArchetypeName(generation.Primary)},ARCH_{ArchetypeName(generation.Secondary)},{generation.MixShift},{generation.SecondaryShift} ; {name}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Writes eight words to a dc.w line, each as $ and four upper-case hex digits, for example 13
    /// as $000D. The last line holds whatever is left.
    /// </summary>
    private static void AppendWords(StringBuilder sb, IEnumerable<int> words)
    {
        foreach (var line in words.Chunk(8))
            sb.AppendLine("\tdc.w " + string.Join(",", line.Select(w => $"${w:X4}")));
    }

    /// <summary>
    /// Square becomes SQUARE. Both files build their ARCH_ symbols through this method, so the
    /// definitions and the uses match.
    /// </summary>
    private static string ArchetypeName(WaveformType type) => type.ToString().ToUpperInvariant();

    // -------------------------------------------------------------------------
    // Code file
    // -------------------------------------------------------------------------

    /// <summary>
    /// The replay routine: tt_init builds the waveforms once, then tt_play is called once a 50 Hz
    /// frame. Only the archetypes the song uses get table code.
    /// </summary>
    public static string ExportCodeFile()
    {
        var exportData = ExportDataBuilder.Build();
        // Archetypes are ordered by remap value, so the tt_init loop below places each table at
        // value*WAVE_LENGTH inside tt_archetypes, where .instrument looks for it.
        var archetypes = exportData.ArchetypeRemapTable.OrderBy(a => a.Value).Select(a => a.Key).ToList();
        var sb = new StringBuilder();

        sb.AppendLine($"; Project : {MusicData.CurrentProjectName}");
        sb.AppendLine("; Replay routine. Assemble together with the data file; load both into chip memory.");
        sb.AppendLine("; Call tt_init once, then tt_play once every 50 Hz frame.");
        sb.AppendLine();
        foreach (var type in archetypes)
            sb.AppendLine($"ARCH_{ArchetypeName(type)} = {exportData.ArchetypeRemapTable[type]}");
        sb.AppendLine($"ARCH_COUNT = {archetypes.Count}");
        sb.AppendLine($"INSTRUMENT_COUNT = {exportData.InstrumentEntries.Count}");
        sb.AppendLine($"ARRANGEMENT_LENGTH = {exportData.ArrangementLength}");
        sb.AppendLine($"ARRANGEMENT_LENGTH_SHIFT = {exportData.ArrangementLengthShift}");
        // The raw assembly multiplies by WAVE_LENGTH with a fixed shift of 10, in both tt_init and
        // tt_trigger_row. It is correct only while BlendedWaveformLength is 1024.
        sb.AppendLine($"WAVE_LENGTH = {InstrumentModel.BlendedWaveformLength}");
        // CH_PERIOD is a long in 1/32 Paula periods so that slides smaller than one period add up.
        // Example: halved period 428 is stored as 13696; a slide of -20 a tick reaches 13056 after
        // 32 ticks, so Paula gets period 408.
        sb.AppendLine("""
            MIN_PERIOD = 113
            CH_PERIOD = 0                   ; long: Paula period in 1/32 steps
            CH_VOLUME = 4                   ; word: 0..64
            CH_PITCH_SLIDE = 6              ; word: 1/32 Paula periods a tick
            CH_VOLUME_SLIDE = 8             ; word: volume steps a tick
            CH_SIZE = 10

            ; ---------------------------------------------------------------------------
            ; tt_init: builds the archetype tables and every instrument's waveform
            ; ---------------------------------------------------------------------------
            tt_init:
                movem.l d0-d7/a0-a6,-(sp)
                lea     tt_archetypes,a1        ; tables follow each other in ARCH_ order
            """);
        // Each tt_tile or tt_noise call fills WAVE_LENGTH bytes at a1 and leaves a1 just past
        // them, so this loop's order decides where each table lands.
        foreach (var type in archetypes)
        {
            if (type == WaveformType.Noise)
            {
                sb.AppendLine("    bsr     tt_noise");
            }
            else
            {
                // The tt_<type>_period label, for example tt_square_period, is defined further
                // down with the same lower-case spelling.
                sb.AppendLine($"    lea     tt_{type.ToString().ToLowerInvariant()}_period,a0");
                sb.AppendLine("    bsr     tt_tile");
            }
        }
        // With mix 2 the formula is (3a + b) / 4: a = 100 and b = -20 give 70. A secondary shift
        // of s reads the secondary table at i >> s, so each secondary sample lasts 2^s output
        // samples. tt_next_row hard-codes 16 rows a segment, and the seek loop tries each of the
        // 16 pacing bytes at most once. The slide floor MIN_PERIOD*16 is 1808 in 1/32 units.
        sb.AppendLine("""

                ; waveform = ((a << mix) - a + b) >> mix, a = primary[i], b = secondary[i >> shift]
                lea     generationData,a0
                lea     tt_waveforms,a1
                moveq   #INSTRUMENT_COUNT-1,d7
                bmi.s   .reset
            .instrument:
                lea     tt_archetypes,a2
                moveq   #0,d0
                move.w  (a0)+,d0
                moveq   #10,d1                  ; WAVE_LENGTH = 1 << 10
                lsl.l   d1,d0
                adda.l  d0,a2
                lea     tt_archetypes,a3
                moveq   #0,d0
                move.w  (a0)+,d0
                lsl.l   d1,d0
                adda.l  d0,a3
                move.w  (a0)+,d4                ; mix
                move.w  (a0)+,d5                ; secondary shift
                moveq   #0,d6
            .sample:
                move.b  0(a2,d6.w),d0
                ext.w   d0
                move.w  d6,d1
                lsr.w   d5,d1
                move.b  0(a3,d1.w),d1
                ext.w   d1
                move.w  d0,d2
                asl.w   d4,d2
                sub.w   d0,d2
                add.w   d1,d2
                asr.w   d4,d2
                move.b  d2,(a1)+
                addq.w  #1,d6
                cmp.w   #WAVE_LENGTH,d6
                blo.s   .sample
                dbf     d7,.instrument

            .reset:
                clr.w   tt_position
                clr.w   tt_row
                clr.w   tt_frames_left
                lea     tt_channels,a0
                moveq   #CH_SIZE*4/2-1,d0
            .clear:
                clr.w   (a0)+
                dbf     d0,.clear
                move.w  #$000f,$dff096          ; audio DMA off
                move.w  #$8200,$dff096          ; master DMA on
                movem.l (sp)+,d0-d7/a0-a6
                rts

            ; ---------------------------------------------------------------------------
            ; tt_play: one 50 Hz frame. A row lasts its pacing entry in frames; a row
            ; whose entry is 0 is skipped.
            ; ---------------------------------------------------------------------------
            tt_play:
                movem.l d0-d7/a0-a6,-(sp)
                subq.w  #1,tt_frames_left
                bgt.s   .slides
                moveq   #15,d7                  ; at most one pass over the pacing table
            .seek:
                lea     tt_pacing,a0
                move.w  tt_row,d0
                moveq   #0,d1
                move.b  0(a0,d0.w),d1
                bne.s   .play_row
                bsr     tt_next_row
                dbf     d7,.seek
                bra.s   .slides                 ; every entry is 0: nothing plays
            .play_row:
                move.w  d1,tt_frames_left
                bsr     tt_trigger_row
                bsr     tt_next_row
            .slides:
                bsr     tt_apply_slides
                movem.l (sp)+,d0-d7/a0-a6
                rts

            tt_next_row:
                addq.w  #1,tt_row
                cmp.w   #16,tt_row
                blo.s   .done
                clr.w   tt_row
                addq.w  #1,tt_position
                cmp.w   #ARRANGEMENT_LENGTH,tt_position
                blo.s   .done
                clr.w   tt_position
            .done:
                rts

            ; Each channel takes its cell. The instrument word selects waveform, volume and
            ; slides; a note whose period is not 0 sets it and restarts the Paula channel.
            ; A note-off arrives as the silent instrument (volume 0); an empty cell, instrument
            ; 0 with note 0's period 0, is kept.
            tt_trigger_row:
                lea     channel_arrangements,a0
                lea     tt_channels,a4
                lea     $dff0a0,a6
                moveq   #1,d6                   ; DMA bit of the channel
                moveq   #0,d7                   ; channels to restart
            .channel:
                move.w  tt_position,d0
                add.w   d0,d0
                move.w  0(a0,d0.w),d1           ; segment
                lsl.w   #6,d1                   ; 64 bytes a segment
                move.w  tt_row,d0
                lsl.w   #2,d0                   ; 4 bytes a row
                add.w   d0,d1
                lea     segments,a1
                move.w  0(a1,d1.w),d2           ; instrument word
                move.w  2(a1,d1.w),d3           ; note word
                add.w   d3,d3
                lea     note_table,a3
                move.w  0(a3,d3.w),d3           ; halved period
                move.w  d2,d0
                or.w    d3,d0
                beq.s   .next
                lea     instrument_data,a2
                move.w  d2,d0
                lsl.w   #3,d0
                move.w  2(a2,d0.w),CH_VOLUME(a4)
                move.w  4(a2,d0.w),CH_PITCH_SLIDE(a4)
                move.w  6(a2,d0.w),CH_VOLUME_SLIDE(a4)
                move.w  CH_VOLUME(a4),8(a6)
                tst.w   d3
                beq.s   .next
                moveq   #0,d0
                move.w  d3,d0
                lsl.l   #5,d0                   ; the halved period is Paula's
                move.l  d0,CH_PERIOD(a4)
                move.w  d6,$dff096              ; channel DMA off
                move.w  d3,6(a6)                ; period
                moveq   #0,d1
                move.w  d2,d1
                moveq   #10,d0
                lsl.l   d0,d1
                add.l   #tt_waveforms,d1
                move.l  d1,(a6)                 ; location
                move.w  #WAVE_LENGTH/2,4(a6)    ; length in words
                or.w    d6,d7
            .next:
                lea     ARRANGEMENT_LENGTH*2(a0),a0
                lea     CH_SIZE(a4),a4
                lea     $10(a6),a6
                add.w   d6,d6
                cmp.w   #16,d6
                blo.w   .channel
                tst.w   d7
                beq.s   .done
                moveq   #1,d1                   ; let Paula see the DMA off for two lines
            .wait:
                move.b  $dff006,d0
            .line:
                cmp.b   $dff006,d0
                beq.s   .line
                dbf     d1,.wait
                or.w    #$8000,d7
                move.w  d7,$dff096              ; restarted channels DMA on
            .done:
                rts

            ; Every tick: volume += slide, clamped to 0..64; period += pitch slide, floored at
            ; the editor's 113 (56.5 for Paula).
            tt_apply_slides:
                lea     tt_channels,a4
                lea     $dff0a0,a6
                moveq   #3,d7
            .channel:
                move.w  CH_VOLUME(a4),d0
                add.w   CH_VOLUME_SLIDE(a4),d0
                bpl.s   .not_below
                moveq   #0,d0
            .not_below:
                cmp.w   #64,d0
                ble.s   .volume
                moveq   #64,d0
            .volume:
                move.w  d0,CH_VOLUME(a4)
                move.w  d0,8(a6)
                move.w  CH_PITCH_SLIDE(a4),d0
                beq.s   .next
                ext.l   d0
                add.l   CH_PERIOD(a4),d0
                cmp.l   #MIN_PERIOD*16,d0
                bge.s   .period
                move.l  #MIN_PERIOD*16,d0
            .period:
                move.l  d0,CH_PERIOD(a4)
                lsr.l   #5,d0
                move.w  d0,6(a6)
            .next:
                lea     CH_SIZE(a4),a4
                lea     $10(a6),a6
                dbf     d7,.channel
                rts
            """);

        // tt_tile and tt_noise are emitted only when an archetype needs them. Every bsr in tt_init
        // then has a target, and no routine is assembled that nothing calls.
        if (archetypes.Any(t => t != WaveformType.Noise))
        {
            sb.AppendLine("""

                ; Tiles a 32-sample period (a0) over one table (a1).
                tt_tile:
                    move.w  #WAVE_LENGTH-1,d7
                    moveq   #0,d0
                .loop:
                    move.b  0(a0,d0.w),(a1)+
                    addq.w  #1,d0
                    and.w   #31,d0
                    dbf     d7,.loop
                    rts
                """);
        }
        // The fixed seed $ace1 makes tt_init build the same noise table every time.
        if (archetypes.Contains(WaveformType.Noise))
        {
            sb.AppendLine("""

                ; Fills one table (a1) from a fixed-seed xorshift generator.
                tt_noise:
                    move.w  #WAVE_LENGTH-1,d7
                    move.w  #$ace1,d0
                .loop:
                    move.w  d0,d1
                    lsl.w   #7,d1
                    eor.w   d1,d0
                    move.w  d0,d1
                    lsr.w   #8,d1
                    lsr.w   #1,d1
                    eor.w   d1,d0
                    move.w  d0,d1
                    lsl.w   #8,d1
                    eor.w   d1,d0
                    move.b  d0,(a1)+
                    dbf     d7,.loop
                    rts
                """);
        }

        sb.AppendLine();
        // Noise gets no period table because tt_noise generates it. For each other archetype, one
        // BasePeriod of its data is written, and tt_tile repeats it with its read index masked to
        // 0..31.
        foreach (var type in archetypes.Where(t => t != WaveformType.Noise))
        {
            var period = WaveformArchetypes.Data[(int)type].Take(WaveformArchetypes.BasePeriod);
            sb.AppendLine($"tt_{type.ToString().ToLowerInvariant()}_period:");
            sb.AppendLine("\tdc.b " + string.Join(",", period));
        }
        // Pacing comes straight from MusicData, not from the export data, as one byte a row.
        // tt_play reads it by row number, and SetPacingValue keeps entries within 0..0x20.
        sb.AppendLine("tt_pacing:");
        sb.AppendLine("\tdc.b " + string.Join(",", MusicData.PacingTable));
        // even puts the word variables and the channel block on even addresses, which 68000 word
        // access needs. The ds.b blocks are reserved space that tt_init fills.
        sb.AppendLine("""
                even
            tt_position:    dc.w 0
            tt_row:         dc.w 0
            tt_frames_left: dc.w 0
            tt_channels:    ds.b CH_SIZE*4
                even
            tt_archetypes:  ds.b ARCH_COUNT*WAVE_LENGTH
            tt_waveforms:   ds.b INSTRUMENT_COUNT*WAVE_LENGTH
            """);
        return sb.ToString();
    }
}

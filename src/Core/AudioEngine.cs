using System;
using System.IO;
using Raylib_cs;
using TrickyTracker.UI;

namespace TrickyTracker.Core
{
    /// <summary>
    /// Static engine for four channels of eight instruments each. Every channel owns its own loaded
    /// Sound per instrument, so the same instrument can sound on several channels at once without
    /// one channel stopping another.
    /// </summary>
    public static class AudioEngine
    {
        // Constants
        private const int MaxVolume = 64;
        private const float AmigaReferencePeriod = 1712.0f;
        private const float AmigaOctaveAdjust = 0.5f;
        private const int AmigaBaseSampleRate = 8363;
        private const float VolumeSlideDivisor = 4.0f;
        private const int WaveformRepeatCount = 256;
        private const float ChannelMixHeadroom = 0.25f;
        /// <summary>
        /// Indexed [channel, instrument], which is 4 x 8 Sounds that all come from the shared
        /// per-instrument WAV bytes in _instrumentWavCache.
        /// </summary>
        private static readonly Sound[,] _channelSounds = new Sound[4, InstrumentModel.MaxInstruments];
        /// <summary>
        /// -1 means no voice. Effect updates, volume changes and queued starts all skip a channel
        /// holding -1.
        /// </summary>
        private static readonly int[] _channelActiveInstrument = new int[4];
        private static readonly byte[][] _instrumentWavCache = new byte[InstrumentModel.MaxInstruments][];
        private static readonly int[] _channelVolumes = new int[4];
        private static readonly float[] _channelPitchMultipliers = new float[4];
        private static readonly float[] _channelBasePitch = new float[4];
        private static readonly int[] _channelVolumeSlides = new int[4];
        private static readonly int[] _channelPitchSlides = new int[4];
        /// <summary>
        /// Fractional slide carry. Each 50 Hz tick adds slide/4, and only the whole part is
        /// applied, so a slide of 1 moves volume by 1 every fourth tick.
        /// </summary>
        private static readonly float[] _channelVolumeAccum = new float[4];
        private static readonly float[] _channelPitchAccum = new float[4];
        private static readonly bool[] _channelMuted = new bool[4];
        /// <summary>
        /// Set only when a note is triggered with playImmediately false. StartQueuedChannels clears
        /// it after starting the sound.
        /// </summary>
        private static readonly bool[] _channelPendingStart = new bool[4];
        private static bool _previewSoundLoaded = false;
        private static Sound _previewSound;
        private static float _previewVolume = 1.0f;
        private static float _previewPitchMultiplier = 1.0f;
        private static int _previewVolumeSlide = 0;
        private static int _previewPitchSlide = 0;
        private static float _previewVolumeAccum = 0f;
        private static float _previewPitchAccum = 0f;
        /// <summary>
        /// Note and instrument of the last preview, used to detect a repeat press as a toggle-off.
        /// -1 means nothing to toggle.
        /// </summary>
        private static int _lastPreviewNote = -1;
        private static int _lastPreviewInstrument = -1;

        // State
        private static bool _isInitialized = false;
        private static bool _isPlaying = false;
        private static int _currentArrangementPosition = 0;
        private static int _currentRowInSegment = 0;
        /// <summary>
        /// Playback clock origin. The target frame is (now - start) * 50, so moving this origin
        /// back seeks playback forward.
        /// </summary>
        private static double _playbackStartTime = 0.0;
        private static double _lastEffectUpdateTime = 0.0;
        /// <summary>
        /// Frames consumed by the rows already played, in the same 50 Hz units as the pacing table.
        /// </summary>
        private static int _frameCounter = 0;

        /// <summary>
        /// Opens the audio device and loads all 32 channel sounds. A second call does nothing until
        /// Shutdown runs.
        /// </summary>
        public static void Initialize()
        {
            if (_isInitialized) return;

            // The device must be open before any Sound can be loaded from a Wave.
            Raylib.InitAudioDevice();

            // Build initial instrument WAV caches
            BuildInstrumentCaches();

            // Load sounds for all instruments on all channels
            for (int channel = 0; channel < 4; channel++)
            {
                for (int instrument = 0; instrument < InstrumentModel.MaxInstruments; instrument++)
                {
                    byte[] wavData = _instrumentWavCache[instrument];
                    Wave wave = Raylib.LoadWaveFromMemory(".wav", wavData);
                    _channelSounds[channel, instrument] = Raylib.LoadSoundFromWave(wave);
                    // The Sound keeps its own copy of the audio, so the intermediate Wave is
                    // released straight away.
                    Raylib.UnloadWave(wave);
                }
                _channelVolumes[channel] = MaxVolume;
                _channelPitchMultipliers[channel] = 1.0f;
                _channelBasePitch[channel] = 1.0f;
                _channelMuted[channel] = false;
                _channelActiveInstrument[channel] = -1;
            }

            _isInitialized = true;
        }

        public static void Shutdown()
        {
            if (!_isInitialized) return;

            // Stop runs first so every sound is halted and the preview unloaded before the Sounds
            // are freed.
            Stop();

            // Stop and unload all sounds
            for (int channel = 0; channel < 4; channel++)
            {
                for (int instrument = 0; instrument < InstrumentModel.MaxInstruments; instrument++)
                {
                    try
                    {
                        if (Raylib.IsSoundPlaying(_channelSounds[channel, instrument]))
                        {
                            Raylib.StopSound(_channelSounds[channel, instrument]);
                        }
                        Raylib.UnloadSound(_channelSounds[channel, instrument]);
                    }
                    catch
                    {
                        // Sound might not be loaded or already unloaded - that's ok
                    }
                }
                _channelActiveInstrument[channel] = -1;
            }

            // Don't manually clear _channelSounds array - let GC handle it

            Raylib.CloseAudioDevice();
            // Reset so that a later Initialize can reopen the device and reload the sounds.
            _isInitialized = false;
        }

        /// <summary>
        /// Starts playback from the beginning and sounds row 0 at once instead of waiting for the
        /// first pacing interval.
        /// </summary>
        public static void Play()
        {
            if (!_isInitialized) return;
            _isPlaying = true;
            _currentArrangementPosition = 0;
            _currentRowInSegment = 0;
            _playbackStartTime = Raylib.GetTime();
            _lastEffectUpdateTime = _playbackStartTime;
            _frameCounter = 0;

            // Queue notes on channels; start them after the initial synchronization
            // so simultaneous and stale channel commands land on the same row.
            QueueNotesForCurrentRow();
            StartQueuedChannels();
        }

        /// <summary>
        /// Seeks to a position that is clamped into range, and rebuilds the frame count so that
        /// later rows keep their normal timing. For example, with pacing 6 on every row of the
        /// 16-row segments, position 1 row 2 gives 96 + 12 = 108 frames, which is 2.16 s.
        /// </summary>
        public static void PlayFrom(int arrangementPosition, int rowInSegment)
        {
            if (!_isInitialized) return;
            _isPlaying = true;
            _currentArrangementPosition = Math.Clamp(arrangementPosition, 0, MusicData.ArrangementLength - 1);
            _currentRowInSegment = Math.Clamp(rowInSegment, 0, MusicData.RowsPerSegment - 1);

            // Calculate frameCounter based on current position and pacing
            // Count frames for all previous arrangement positions
            int frames = 0;
            // Every segment has the same pacing table, so each earlier position costs one full
            // pass over it.
            for (int i = 0; i < _currentArrangementPosition; i++)
            {
                for (int r = 0; r < MusicData.RowsPerSegment; r++)
                {
                    frames += MusicData.PacingTable[r];
                }
            }
            // Count frames for current segment up to current row
            for (int r = 0; r < _currentRowInSegment; r++)
            {
                frames += MusicData.PacingTable[r];
            }
            _frameCounter = frames;

            // Calculate start time so playback timing is in sync
            // frameCounter / 50 = seconds since start
            double secondsElapsed = frames / 50.0;
            // Backdating the start makes UpdatePlayback's target frame equal _frameCounter right
            // now, so the next row waits out only its own pacing.
            _playbackStartTime = Raylib.GetTime() - secondsElapsed;

            // The effect clock starts now, not at the backdated time, so the first Update runs no
            // burst of "missed" ticks and fresh notes start their slides from the beginning.
            _lastEffectUpdateTime = _playbackStartTime + secondsElapsed;

            // Queue the current row, then start queued channels immediately
            QueueNotesForCurrentRow();
            StartQueuedChannels();
        }

        /// <summary>
        /// Resets the position to the start and halts every channel sound and the preview. Pending
        /// starts are dropped so nothing queued fires later.
        /// </summary>
        public static void Stop()
        {
            _isPlaying = false;
            _currentArrangementPosition = 0;
            _currentRowInSegment = 0;
            _playbackStartTime = 0.0;
            _frameCounter = 0;
            // The effect clock restarts at the current time, so the next Update runs no tick for
            // the time before the stop. Before Initialize no tick runs, so 0 stands.
            _lastEffectUpdateTime = _isInitialized ? Raylib.GetTime() : 0.0;
            for (int i = 0; i < 4; i++)
            {
                _channelPendingStart[i] = false;
                for (int j = 0; j < InstrumentModel.MaxInstruments; j++)
                {
                    try
                    {
                        Sound s = _channelSounds[i, j];
                        Raylib.StopSound(s);
                        Raylib.StopSound(s);
                        Raylib.StopSound(s);
                    }
                    catch { }
                }
                _channelActiveInstrument[i] = -1;
            }
            StopPreview();
        }

        /// <summary>
        /// Stops the currently playing preview (used for toggle-off detection)
        /// </summary>
        public static void StopPreview()
        {
            StopAndUnloadPreviewSound();
            // Clear tracking so next click will trigger a fresh preview
            _lastPreviewNote = -1;
            _lastPreviewInstrument = -1;
        }

        /// <summary>
        /// deltaTime is not used. Timing comes from Raylib.GetTime, so slides and rows stay tied to
        /// wall time whatever the frame rate.
        /// </summary>
        public static void Update(float deltaTime)
        {
            if (!_isInitialized) return;

            // Run effect updates at a fixed 50Hz rate so they are decoupled from render frame rate
            double currentTime = Raylib.GetTime();
            const double effectInterval = 0.02; // 50Hz — same as frameCounter
            double elapsed = currentTime - _lastEffectUpdateTime;
            // Runs one effect tick for each whole 20 ms that has elapsed, and leaves the remainder
            // for the next call. After a long stall, many ticks run back to back.
            while (elapsed >= effectInterval)
            {
                _lastEffectUpdateTime += effectInterval;
                elapsed -= effectInterval;

                UpdatePreviewSound();
                UpdateChannelEffects();
            }

            UpdatePlayback(currentTime);
        }

        private static void UpdatePreviewSound()
        {
            // Slides only move a preview that is loaded and still sounding.
            if (!_previewSoundLoaded || !Raylib.IsSoundPlaying(_previewSound))
                return;

            // One tick per FT2 volume slide tick — same divisor as the tracker body
            if (_previewVolumeSlide != 0)
            {
                float previewVolumeSlide = _previewVolumeSlide / VolumeSlideDivisor;
                _previewVolumeAccum += previewVolumeSlide;
                int previewVolumeStep = (int)Math.Truncate(_previewVolumeAccum);
                if (previewVolumeStep != 0)
                {
                    // Converts the 0-1 sound volume back to the 0-64 scale. For example, 0.25 /
                    // 0.25 * 64 = 64, then the whole step is applied, then the value is converted
                    // back with the same headroom.
                    float previewVolume = _previewVolume / ChannelMixHeadroom * 64.0f;
                    if (previewVolumeStep > 0)
                    {
                        previewVolume = Math.Min(MaxVolume, previewVolume + previewVolumeStep);
                    }
                    else
                    {
                        previewVolume = Math.Max(0, previewVolume - (-previewVolumeStep));
                    }
                    _previewVolume = previewVolume / 64.0f * ChannelMixHeadroom;
                    _previewVolumeAccum -= previewVolumeStep;
                }
                Raylib.SetSoundVolume(_previewSound, Math.Clamp(_previewVolume, 0.0f, 1.0f));
            }

            // Apply pitch slide with FT2 formula: use Amiga period = 1712 / mult
            if (_previewPitchSlide != 0)
            {
                // same divisor as the tracker body
                float pitchSlideDelta = _previewPitchSlide / VolumeSlideDivisor;
                _previewPitchAccum += pitchSlideDelta;
                int previewPitchStep = (int)Math.Truncate(_previewPitchAccum);
                if (previewPitchStep != 0)
                {
                    // Turns the multiplier back into a period (1712 / (mult / 0.5)), subtracts the
                    // slide, and converts back. A positive slide shortens the period and raises
                    // the pitch. At mult 1.0 the period is 856, and a step of 1 gives 1712 / 855 *
                    // 0.5, about 1.00117.
                    float previewPitchPeriod =
                        AmigaReferencePeriod / (_previewPitchMultiplier / AmigaOctaveAdjust) - previewPitchStep;
                    // Clamp to valid Amiga range
                    if (previewPitchPeriod > 0)
                    {
                        _previewPitchMultiplier = AmigaReferencePeriod / previewPitchPeriod * AmigaOctaveAdjust;
                    }
                    _previewPitchAccum -= previewPitchStep;
                    try
                    {
                        Raylib.SetSoundPitch(
                            _previewSound,
                            _previewPitchMultiplier
                        );
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Slides advance only while the channel's active sound is playing, so a finished or cut
        /// note stops sliding.
        /// </summary>
        private static void UpdateChannelEffects()
        {
            for (int i = 0; i < 4; i++)
            {
                if (_channelActiveInstrument[i] >= 0 &&
                    Raylib.IsSoundPlaying(_channelSounds[i, _channelActiveInstrument[i]]))
                {
                    ApplyVolumeSlide(i);
                    ApplyPitchSlide(i);
                }
            }
        }

        private static void ApplyVolumeSlide(int channel)
        {
            if (_channelVolumeSlides[channel] == 0) return;

            // One tick every 4 frames: FT2 applies volume slide on tick 0, 4, 8...
            float volSlideTickValue = _channelVolumeSlides[channel] / VolumeSlideDivisor;
            _channelVolumeAccum[channel] += volSlideTickValue;
            int volumeStep = (int)Math.Truncate(_channelVolumeAccum[channel]);
            if (volumeStep == 0) return;

            float newVolume = _channelVolumes[channel];
            // Clamped to 0-64. For example, a slide of -3 gives -0.75 per tick, and the first
            // whole step of -1 lands on the second tick with -0.5 carried.
            newVolume = volumeStep > 0 ? Math.Min(MaxVolume, newVolume + volumeStep) : Math.Max(0, newVolume - (-volumeStep));
            // The volume stays on whole steps, and the fractional part waits in the accumulator.
            _channelVolumes[channel] = (int)newVolume;
            _channelVolumeAccum[channel] -= volumeStep;

            ApplyChannelVolume(channel);
        }

        private static void ApplyPitchSlide(int channel)
        {
            if (_channelPitchSlides[channel] == 0) return;

            // One tick every 4 frames: FT2 applies pitch slide on tick 0, 4, 8...
            float pitchSlideTickDelta = _channelPitchSlides[channel] / VolumeSlideDivisor;
            _channelPitchAccum[channel] += pitchSlideTickDelta;
            int pitchStep = (int)Math.Truncate(_channelPitchAccum[channel]);
            if (pitchStep == 0) return;

            // Use FT2 formula: Amiga period = 1712 / mult, pitch slide adds to period
            float newPeriod =
                AmigaReferencePeriod / (_channelPitchMultipliers[channel] / AmigaOctaveAdjust) -
                pitchStep;
            // Clamp to valid Amiga range
            if (newPeriod > 0)
            {
                // Same period conversion as the preview path. Slide steps are applied to the
                // period, not to the multiplier, so each step changes pitch more as the period
                // shrinks.
                _channelPitchMultipliers[channel] = AmigaReferencePeriod / newPeriod * AmigaOctaveAdjust;
            }
            _channelPitchAccum[channel] -= pitchStep;

            try
            {
                Raylib.SetSoundPitch(
                    _channelSounds[channel, _channelActiveInstrument[channel]],
                    _channelPitchMultipliers[channel]
                );
            }
            catch { }
        }

        /// <summary>
        /// Does nothing for a channel without a voice. The stored 0-64 volume is still kept for
        /// when a voice starts.
        /// </summary>
        private static void ApplyChannelVolume(int channel)
        {
            if (_channelActiveInstrument[channel] < 0) return;
            // Raylib-cs doesn't have per-voice volume, so we use sound-level volume
            // Map Amiga volume (0-64) to linear volume (0.0-1.0)
            float volume = Math.Clamp(_channelVolumes[channel] / 64.0f * ChannelMixHeadroom, 0.0f, 1.0f);
            Raylib.SetSoundVolume(_channelSounds[channel, _channelActiveInstrument[channel]], volume);
        }

        private static void UpdatePlayback(double currentTime)
        {
            if (!_isPlaying) return;

            // The 50 Hz frame that real time has reached since the playback origin.
            int targetFrameCount = (int)((currentTime - _playbackStartTime) * 50.0);

            // Advance all frames at once if we're behind
            int pacing = MusicData.PacingTable[_currentRowInSegment];

            // Skip zero-pacing rows in bulk
            while (pacing == 0 && _isPlaying)
            {
                _currentRowInSegment++;
                if (_currentRowInSegment >= MusicData.RowsPerSegment)
                {
                    _currentRowInSegment = 0;
                    _currentArrangementPosition++;
                    if (_currentArrangementPosition >= MusicData.ArrangementLength)
                    {
                        // Loop back to start
                        _currentArrangementPosition = 0;
                        _currentRowInSegment = 0;
                        // On wrap, the clock restarts at the current time and row 0 of position 0
                        // is sounded right away.
                        _playbackStartTime = currentTime;
                        _frameCounter = 0;
                        QueueNotesForCurrentRow();
                        StartQueuedChannels();
                        return;
                    }
                }
                pacing = MusicData.PacingTable[_currentRowInSegment];
            }

            // Process rows until we catch up to real time
            while (_frameCounter + pacing <= targetFrameCount && _isPlaying)
            {
                // Frames are added from the pacing of the row being left, so a row's pacing is how
                // long it lasts before the next row sounds.
                _frameCounter += pacing;
                _currentRowInSegment++;
                if (_currentRowInSegment >= MusicData.RowsPerSegment)
                {
                    _currentRowInSegment = 0;
                    _currentArrangementPosition++;
                    if (_currentArrangementPosition >= MusicData.ArrangementLength)
                    {
                        // Loop back to start
                        _currentArrangementPosition = 0;
                        _currentRowInSegment = 0;
                        _playbackStartTime = currentTime;
                        _frameCounter = 0;
                        // Queue notes BEFORE starting sounds so synchronous channel updates happen first.
                        QueueNotesForCurrentRow();
                        StartQueuedChannels();
                        return;
                    }
                }

                // Queue notes BEFORE starting sounds so synchronous channel updates happen first.
                QueueNotesForCurrentRow();
                StartQueuedChannels();

                // Skip zero-pacing rows without consuming time
                pacing = MusicData.PacingTable[_currentRowInSegment];
                // Passes over pacing-0 rows after the new row, so the loop condition tests the
                // next row that actually takes time.
                while (pacing == 0 && _isPlaying)
                {
                    _currentRowInSegment++;
                    if (_currentRowInSegment >= MusicData.RowsPerSegment)
                    {
                        _currentRowInSegment = 0;
                        _currentArrangementPosition++;
                        if (_currentArrangementPosition >= MusicData.ArrangementLength)
                        {
                            // Loop back to start
                            _currentArrangementPosition = 0;
                            _currentRowInSegment = 0;
                            _playbackStartTime = currentTime;
                            _frameCounter = 0;
                            QueueNotesForCurrentRow();
                            StartQueuedChannels();
                            return;
                        }
                    }
                    pacing = MusicData.PacingTable[_currentRowInSegment];
                }
            }
        }

        private static void QueueNotesForCurrentRow()
        {
            for (int ch = 0; ch < 4; ch++)
            {
                QueueNoteForChannel(ch);
            }
        }

        /// <summary>
        /// Muted channels are not triggered, but a voice that is already sounding keeps playing.
        /// </summary>
        private static void QueueNoteForChannel(int channel)
        {
            if (_channelMuted[channel]) return;

            ChannelArrangement arrangement = MusicData.ChannelArrangements[channel];
            if (_currentArrangementPosition >= arrangement.Length) return;

            int segmentIndex = arrangement.SegmentIndices[_currentArrangementPosition];
            if (!TryGetSegment(segmentIndex, out Segment segment)) return;

            // Also guards against a segment whose Notes array is shorter than RowsPerSegment.
            if (_currentRowInSegment >= MusicData.RowsPerSegment) return; // Safety check

            NoteData noteData = segment.Notes[_currentRowInSegment];
            if (noteData.IsEmpty) return;

            // Note-cut row: stop, but preserve the channel's volume/effect state.
            if (noteData.IsNoteOff)
            {
                TriggerSilentNote(channel);
                return;
            }

            // Trigger the note on the target channel
            TriggerNoteOnChannel(channel, noteData.Note, noteData.Instrument, true);
        }

        private static bool TryGetSegment(int segmentIndex, out Segment segment)
        {
            // Asks MusicData to create the segment before the bounds check, so an index that is
            // still out of range just leaves the channel silent for this row.
            MusicData.EnsureSegmentExists(segmentIndex);
            if (segmentIndex < MusicData.Segments.Count)
            {
                segment = MusicData.Segments[segmentIndex];
                return true;
            }
            segment = null;
            return false;
        }

        private static void StartQueuedChannels()
        {
            for (int ch = 0; ch < 4; ch++)
            {
                // Starts only channels that still have a voice. A note-off that arrives after the
                // queueing clears the voice, and that channel is skipped.
                if (_channelPendingStart[ch] && _channelActiveInstrument[ch] >= 0)
                {
                    Raylib.PlaySound(_channelSounds[ch, _channelActiveInstrument[ch]]);
                    _channelPendingStart[ch] = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the WAV bytes for all eight instruments. The loaded Sounds are not changed by
        /// this, so the caller has to reload them.
        /// </summary>
        private static void BuildInstrumentCaches()
        {
            // Build a cached WAV (in-memory) for each instrument using the
            // instrument's inline loop settings.
            for (int i = 0; i < InstrumentModel.MaxInstruments; i++)
            {
                InstrumentModel instrument = InstrumentBank.GetInstrument(i);
                instrument.GenerateBlendedWaveform();
                _instrumentWavCache[i] = CreateWavDataFromBlend(
                    instrument.BlendedWaveform,
                    AmigaBaseSampleRate
                );
            }
        }

        /// <summary>
        /// Rebuild cached WAV data and reload all sounds. Call when instrument settings change.
        /// </summary>
        public static void RebuildAllInstrumentCaches()
        {
            // Before Initialize there are no Sounds to replace. The caches are built during
            // Initialize.
            if (!_isInitialized) return;

            BuildInstrumentCaches();

            for (int instrument = 0; instrument < InstrumentModel.MaxInstruments; instrument++)
            {
                for (int channel = 0; channel < 4; channel++)
                {
                    try
                    {
                        // A sound that is playing is unloaded without being stopped first. The
                        // channel's active index still points at the reloaded slot.
                        Raylib.UnloadSound(_channelSounds[channel, instrument]);
                    }
                    catch { }

                    byte[] wavData = _instrumentWavCache[instrument];
                    Wave wave = Raylib.LoadWaveFromMemory(".wav", wavData);
                    _channelSounds[channel, instrument] = Raylib.LoadSoundFromWave(wave);
                    Raylib.UnloadWave(wave);
                }
            }
        }

        /// <summary>
        /// Rebuild cached WAV for a single instrument and reload its per-channel Sound(s).
        /// Useful when only the loop offset/length changed so we don't rebuild everything.
        /// </summary>
        public static void ReloadInstrumentSound(int instrumentIndex)
        {
            if (!_isInitialized) return;
            // Out-of-range indices are ignored, so the cache and sound arrays are never indexed
            // past their eight instruments.
            if (instrumentIndex < 0 || instrumentIndex >= InstrumentModel.MaxInstruments) return;

            // Build cache for the specified instrument
            InstrumentModel instrument = InstrumentBank.GetInstrument(instrumentIndex);
            instrument.GenerateBlendedWaveform();
            _instrumentWavCache[instrumentIndex] = CreateWavDataFromBlend(
                instrument.BlendedWaveform,
                AmigaBaseSampleRate
            );

            // Reload sounds for all channels that use this instrument only
            for (int ch = 0; ch < 4; ch++)
            {
                try
                {
                    // Stopped before unloading, so the channel voice goes silent instead of being
                    // freed mid-play.
                    if (Raylib.IsSoundPlaying(_channelSounds[ch, instrumentIndex]))
                    {
                        Raylib.StopSound(_channelSounds[ch, instrumentIndex]);
                    }
                    Raylib.UnloadSound(_channelSounds[ch, instrumentIndex]);
                }
                catch { }

                Wave wave = Raylib.LoadWaveFromMemory(".wav", _instrumentWavCache[instrumentIndex]);
                _channelSounds[ch, instrumentIndex] = Raylib.LoadSoundFromWave(wave);
                Raylib.UnloadWave(wave);
            }
        }

        public static void ToggleMute(int channelIndex)
        {
            if (channelIndex >= 0 && channelIndex < 4)
            {
                _channelMuted[channelIndex] = !_channelMuted[channelIndex];
            }
        }

        public static bool IsChannelMuted(int channelIndex)
        {
            if (channelIndex < 0 || channelIndex >= 4) return false;
            return _channelMuted[channelIndex];
        }

        private static void TriggerNoteOnChannel(
            int channel,
            int noteIndex,
            int instrumentIndex,
            bool playImmediately = true
        ) {
            // Out-of-range channel or instrument indices are ignored, as for empty cells, so bad
            // note data cannot index past the arrays.
            if (channel < 0 || channel >= 4) return;
            if (instrumentIndex < 0 || instrumentIndex >= InstrumentModel.MaxInstruments) return;

            InstrumentModel instrument = InstrumentBank.GetInstrument(instrumentIndex);

            // Stop previous instrument on this channel
            if (_channelActiveInstrument[channel] >= 0)
            {
                try
                {
                    Sound previous = _channelSounds[channel, _channelActiveInstrument[channel]];
                    if (Raylib.IsSoundPlaying(previous))
                    {
                        Raylib.StopSound(previous);
                    }
                }
                catch { }
            }

            // Set active instrument for this channel
            _channelActiveInstrument[channel] = instrumentIndex;

            // Get the Sound for this channel
            Sound sound = _channelSounds[channel, instrumentIndex];

            // Calculate pitch from note
            // FT2 sets volume from instrument when note is triggered
            _channelVolumes[channel] = instrument.Volume;
            // Every trigger resets the volume, pitch, slides and carry from the instrument.
            // Nothing carries over from the previous note.
            _channelBasePitch[channel] = CalculatePitchMultiplier(noteIndex);
            _channelPitchMultipliers[channel] = _channelBasePitch[channel];
            _channelVolumeSlides[channel] = instrument.VolumeSlide;
            _channelPitchSlides[channel] = instrument.PitchSlide;
            _channelVolumeAccum[channel] = 0.0f;
            _channelPitchAccum[channel] = 0.0f;

            // Apply volume first, then set pitch & optionally play immediately so
            // notes scheduled for the same row start at nearly the same time.
            ApplyChannelVolume(channel);
            // The sound starts at most 4x. The stored multiplier is not capped, so the first slide
            // step works from the uncapped value.
            Raylib.SetSoundPitch(sound, Math.Min(_channelBasePitch[channel], 4f));
            if (playImmediately)
            {
                Raylib.PlaySound(sound);
            }
            else
            {
                // Defer starting the sound - queued to be started once per-row queueing completes.
                _channelPendingStart[channel] = true;
            }

            // Flash the instrument editor for this instrument
            UIManager.InstrumentEditor?.TriggerInstrumentFlash(instrumentIndex);
        }

        /// <summary>
        /// Only the slides and the volume carry are reset. The pitch accumulator and multiplier
        /// stay as they were.
        /// </summary>
        private static void TriggerSilentNote(int channel)
        {
            if (channel < 0 || channel >= 4) return;

            // Stop whatever is currently playing, and put the channel in a
            // no-voice state so future volume/effect processing doesn't touch it.
            if (_channelActiveInstrument[channel] >= 0)
            {
                try
                {
                    Sound previous = _channelSounds[channel, _channelActiveInstrument[channel]];
                    if (Raylib.IsSoundPlaying(previous))
                    {
                        Raylib.StopSound(previous);
                    }
                }
                catch { }
            }

            _channelActiveInstrument[channel] = -1;
            _channelVolumes[channel] = 0;
            _channelVolumeSlides[channel] = 0;
            _channelPitchSlides[channel] = 0;
            _channelVolumeAccum[channel] = 0.0f;
            // Has no effect, because the voice is already -1 and ApplyChannelVolume returns early.
            ApplyChannelVolume(channel);
        }

        public static void PlayNotePreview(int noteIndex, int instrumentIndex)
        {
            if (!_isInitialized) return;
            // Index 0 is rejected, and only notes that have an AmigaPeriods entry can be
            // previewed.
            if (noteIndex <= 0 || noteIndex >= MusicData.AmigaPeriods.Length) return;
            if (instrumentIndex < 0 || instrumentIndex >= InstrumentModel.MaxInstruments) return;

            // Check if this is a toggle-off (same note+instrument currently playing)
            InstrumentModel instrument = InstrumentBank.GetInstrument(instrumentIndex);
            // A repeat press of the same note and instrument stops the preview. When the
            // instrument has a volume slide, the press restarts it instead.
            if (IsPreviewPlaying && noteIndex == _lastPreviewNote && instrumentIndex == _lastPreviewInstrument)
            {
                // Same button clicked/played while playing - stop it (preview toggle)
                // Toggle off only when no volume slide (so slides keep playing).
                if (instrument.VolumeSlide == 0)
                {
                    StopPreview();
                    _lastPreviewNote = -1;
                    _lastPreviewInstrument = -1;
                    return;
                }
            }

            // Load the blended waveform as a WAV in memory for this preview
            byte[] previewWav = _instrumentWavCache[instrumentIndex];
            // Each preview loads its own Sound from the cache, so it never conflicts with channel
            // voices.
            Wave previewWave = Raylib.LoadWaveFromMemory(".wav", previewWav);
            Sound previewLoaded = Raylib.LoadSoundFromWave(previewWave);
            Raylib.UnloadWave(previewWave);

            // Stop any existing preview first (unload to free previous memory)
            StopAndUnloadPreviewSound();

            // Mark this as the currently playing preview
            _lastPreviewNote = noteIndex;
            _lastPreviewInstrument = instrumentIndex;

            // Use the loaded sound as the preview sound
            _previewSound = previewLoaded;
            _previewSoundLoaded = true;

            // Initialize preview state with instrument values
            InitializePreviewState(instrument);

            // Set pitch before playing so pitch slide extends from the correct frequency
            float previewPitch = CalculatePitchMultiplier(noteIndex);
            _previewPitchMultiplier = previewPitch;
            Raylib.SetSoundPitch(_previewSound, Math.Min(previewPitch, 4f));
            Raylib.PlaySound(_previewSound);

            // Flash the instrument editor for this instrument
            UIManager.InstrumentEditor?.TriggerInstrumentFlash(instrumentIndex);
        }

        /// <summary>
        /// Play all non-muted channels at a specific arrangement position and row.
        /// Used by the always-on edit-preview.
        /// </summary>
        public static void PlayRowPreview(int arrangementPosition, int rowIndex)
        {
            // Skipped while the song is playing so that row previews do not interrupt song voices.
            // Each call retriggers every non-muted channel that has a note in that row.
            if (!_isInitialized || _isPlaying) return;
            if (arrangementPosition < 0 || arrangementPosition >= MusicData.ArrangementLength) return;
            if (rowIndex < 0 || rowIndex >= MusicData.RowsPerSegment) return;

            for (int ch = 0; ch < 4; ch++)
            {
                if (IsChannelMuted(ch)) continue;

                ChannelArrangement arrangement = MusicData.ChannelArrangements[ch];
                if (arrangementPosition >= arrangement.Length) continue;

                Segment segment;
                if (!TryGetSegment(arrangement.SegmentIndices[arrangementPosition], out segment))
                    continue;

                NoteData noteData = segment.Notes[rowIndex];
                if (noteData.IsEmpty) continue;

                if (noteData.IsNoteOff)
                {
                    TriggerSilentNote(ch);
                }
                else
                {
                    TriggerNoteOnChannel(ch, noteData.Note, noteData.Instrument, true);
                }
            }
        }

        /// <summary>
        /// Returns 1.0 for unknown notes and zero periods. Otherwise the multiplier is 1712 /
        /// period / 2, so a period of 856 gives 1.0 and 428 gives 2.0.
        /// </summary>
        private static float CalculatePitchMultiplier(int noteIndex)
        {
            if (noteIndex < 0 || noteIndex >= MusicData.AmigaPeriods.Length) return 1.0f;

            int amigaPeriod = MusicData.AmigaPeriods[noteIndex];
            if (amigaPeriod == 0) return 1.0f;

            // FT2 uses the preserved legacy factor of half AmigaReferencePeriod / period.
            return AmigaReferencePeriod / amigaPeriod * AmigaOctaveAdjust;
        }

        private static void StopAndUnloadPreviewSound()
        {
            if (!_previewSoundLoaded) return;
            try
            {
                Raylib.StopSound(_previewSound);
                Raylib.UnloadSound(_previewSound);
                // Cleared only once both calls have returned. If either call throws, the flag
                // stays set.
                _previewSoundLoaded = false;
            }
            catch { }
        }

        private static void InitializePreviewState(InstrumentModel instrument)
        {
            // FT2 initialises voice volume from the instrument volume
            _previewVolume = Math.Clamp(instrument.Volume / 64.0f * ChannelMixHeadroom, 0.0f, 1.0f);
            _previewPitchMultiplier = 1.0f;
            _previewVolumeSlide = instrument.VolumeSlide;
            _previewPitchSlide = instrument.PitchSlide;
            _previewVolumeAccum = 0f;
            _previewPitchAccum = 0f;
            Raylib.SetSoundVolume(_previewSound, _previewVolume);
        }

        /// <summary>
        /// Build an in-memory WAV from repeated baked Amiga samples
        /// </summary>
        private static byte[] CreateWavDataFromBlend(sbyte[] samples, int sampleRate)
        {
            int numChannels = 1;
            int bitsPerSample = 16;
            int dataSize = samples.Length * WaveformRepeatCount * numChannels * (bitsPerSample / 8);
            int fileSize = 44 + dataSize;

            using MemoryStream ms = new MemoryStream();
            using BinaryWriter bw = new BinaryWriter(ms);
            // RIFF header
            bw.Write(new char[] { 'R', 'I', 'F', 'F' });
            // The RIFF size counts from after the size field, so it is the file size minus the 8
            // bytes of the tag and the size.
            bw.Write(fileSize - 8);
            bw.Write(new char[] { 'W', 'A', 'V', 'E' });

            // fmt chunk
            bw.Write(new char[] { 'f', 'm', 't', ' ' });
            bw.Write(16); // PCM chunk size
            bw.Write((short)1); // Audio format (1 = PCM)
            bw.Write((short)numChannels);
            bw.Write(sampleRate);
            bw.Write((sampleRate * numChannels * bitsPerSample) / 8); // Byte rate
            bw.Write((short)((numChannels * bitsPerSample) / 8)); // Block align
            bw.Write((short)bitsPerSample);

            // data chunk
            bw.Write(new char[] { 'd', 'a', 't', 'a' });
            bw.Write(dataSize);

            for (int repeat = 0; repeat < WaveformRepeatCount; repeat++)
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    // Scales signed 8-bit to 16-bit. -128 becomes -32767 and 127 becomes about
                    // 32511.
                    short pcm = (short)Math.Clamp(samples[i] / 128f * 32767f, -32768f, 32767f);
                    bw.Write(pcm);
                }
            }

            return ms.ToArray();
        }

        // ========== Public Properties ==========

        public static bool IsPlaying => _isPlaying;
        public static int CurrentArrangementPosition => _currentArrangementPosition;
        public static int CurrentRowInSegment => _currentRowInSegment;

        /// <summary>
        /// A preview faded below 0.01 counts as stopped. A repeat press while it is that quiet
        /// therefore starts a fresh preview instead of toggling it off.
        /// </summary>
        public static bool IsPreviewPlaying =>
            _previewSoundLoaded && Raylib.IsSoundPlaying(_previewSound) && _previewVolume > 0.01f;
    }
}

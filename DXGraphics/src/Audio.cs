/*
 * Plays sound effects and MP3 streams through one NAudio mixer, and also cuts sprite frames out of
 * an image sheet. Audio reads audio.txt into three tables: volume groups, sound tags and sounds.
 * It uses them to turn a tag into a file name and a volume. It loads each file once into an
 * AudioSample that stays attached to the mixer. Playing rewinds that sample to position 0, and
 * stopping seeks it to its end, so a silent sound is just an exhausted stream. Three MP3Data slots
 * hold MP3 streams on the same mixer, each with its own master volume. initAudio must run first,
 * because the volume, MP3 and sound members dereference those slots and the mixer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using NAudio.Wave;
using System.Windows.Forms;
using System.Collections;


namespace DXGraphics
{
    /// <summary>
    /// Owns the output device, the mixer, the parsed audio configuration and every loaded sample;
    /// the Sound and MP3 members below share the mixer and the mp3Data slots.
    /// </summary>
    public class Audio
    {
        /// <summary>
        /// Indices into mp3Data; the SFX slot's master volume also scales every sound effect in
        /// getVolumeFromTag.
        /// </summary>
        public const int MP3_MUSIC = 0;
        public const int MP3_ENVIRONMENT = 1;
        public const int MP3_SFX = 2;

        /// <summary>
        /// initAudio only does anything while this is true.
        /// </summary>
        private bool soundActive = true;

        public bool SoundActive
        {
            get { return soundActive; }
        }

        /// <summary>
        /// True only between a successful initAudio and closeAudio; Play, Stop and isSoundPlaying
        /// do nothing otherwise.
        /// </summary>
        public bool SoundWorking
        {
            get { return (soundActive && soundCreated); }
        }

        /// <summary>
        /// Gates only playInterfaceSound; Play ignores it.
        /// </summary>
        private bool interfaceClicks = true;

        public bool InterfaceClicks
        {
            get { return interfaceClicks; }
            set { interfaceClicks = value; }
        }

        /// <summary>
        /// Entry in soundDataDictionary for one loaded file. currentPlayingTag remembers the tag
        /// last played through the sample, so setSFXMasterVolume can recompute that tag's volume
        /// when the master changes.
        /// </summary>
        private class SFX_DATA
        {
            public AudioSample sample;
            public int soundType = -1;
            public float defaultVolume = 1.0f;
            public int countPlaying;
            public string currentPlayingTag = "";
        }

        /// <summary>
        /// One line of the --volumegroups section: a group name and a factor stored as percent /
        /// 100, e.g. "music 80" gives 0.8.
        /// </summary>
        private class AUDIO_VolumeGroup
        {
            public string tag = "";
            public float volume = 1.0f;
        }

        /// <summary>
        /// One line of the --soundtags section: tag, file name, then an optional volume group and
        /// an optional percent.
        /// </summary>
        private class AUDIO_SoundTags
        {
            public string tag = "";
            public string filename = "";
            public string volumegroup = "";
            public float volume = 1.0f;
        }

        /// <summary>
        /// One line of the --sounds section; either filename is set (with optional group and
        /// percent) or soundtag names an AUDIO_SoundTags entry (with optional percent), never both.
        /// </summary>
        private class AUDIO_Sound
        {
            public string tag = "";
            public string filename = "";
            public string soundtag = "";
            public string volumegroup = "";
            public float volume = 1.0f;
        }

        private IWavePlayer waveOut;
        private WaveMixerStream32 mixer;
        private SparseArray sfx = new SparseArray();
        private bool soundCreated = false;
        private bool useDirectSound = false;
        private Dictionary<string, AUDIO_VolumeGroup> volumeGroupsDictionary = new Dictionary<string, AUDIO_VolumeGroup>();
        private Dictionary<string, AUDIO_SoundTags> soundTagsDictionary = new Dictionary<string, AUDIO_SoundTags>();
        private Dictionary<string, AUDIO_Sound> soundsDictionary = new Dictionary<string, AUDIO_Sound>();
        /// <summary>
        /// Loaded samples keyed by lower-case file name. Tags that share a file share one sample,
        /// so playing, stopping or testing one tag acts on the others too.
        /// </summary>
        private Dictionary<string, SFX_DATA> soundDataDictionary = new Dictionary<string, SFX_DATA>();

        private SparseArray soundTagsArray = new SparseArray();
        private SparseArray soundsArray = new SparseArray();

        /// <summary>
        /// Per-channel MP3 state. The stream's volume is currentMp3Volume × masterMP3Volume;
        /// mp3Position holds the read position saved by pauseMp3.
        /// </summary>
        private class MP3Data
        {
            public WaveChannel32 mp3Stream;

            public bool mp3Paused = false;
            public long mp3Position;

            public float currentMp3Volume = 1f;
            public float masterMP3Volume = 1.0f;
        }

        /// <summary>
        /// Indexed by the MP3_ constants; the entries stay null until initMP3 runs.
        /// </summary>
        private MP3Data[] mp3Data = new MP3Data[3];

        /// <summary>
        /// The order matters: initMP3 creates the slots that CreateWaveOut (through CloseWaveOut)
        /// and loadAudio's callers dereference. loadAudio swallows its own errors, so a missing or
        /// broken audio.txt still ends with soundCreated true and empty tables. A second call after
        /// success does nothing.
        /// </summary>
        public void initAudio()
        {
            if (soundActive && !soundCreated)
            {
                try
                {
                    initMP3();
                    if (!CreateWaveOut())
                    {
                        soundCreated = false;
                        return;
                    }
                    loadAudio();
                }
                catch (Exception) { return; }
                soundCreated = true;
            }
        }

        public void closeAudio()
        {
            // Runs even when output was never created, so a loader left by loadAudio is closed in
            // every case.
            closeSFXLoader();

            if (soundCreated)
            {
                // CloseWaveOut detaches and disposes the MP3 streams before the device stops; the
                // mixer is disposed only after that.
                CloseWaveOut();
                mixer.Dispose();
                soundCreated = false;
            }
        }

        //############# SFX STUFF ################

        public void playInterfaceSound(string tag)
        {
            // Both flags must hold: audio running and interface clicks enabled.
            if (SoundWorking && InterfaceClicks)
            {
                Play(tag);
            }
        }

        public void Stop(string tag)
        {
            if (SoundWorking)
            {
                string filename = getFilenameFromTag(tag);
                if (filename.Length > 0)
                {
                    try
                    {
                        // If the file was never loaded, the indexer throws and the catch turns
                        // Stop into a no-op.
                        SFX_DATA sfx_update = soundDataDictionary[filename];
                        if (sfx_update != null)
                        {
                            // Seeking to the end silences the sample without taking it out of the
                            // mixer, so a later Play only needs to rewind it.
                            sfx_update.sample.Position = sfx_update.sample.Length;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        public void Play(string tag)
        {
            if (SoundWorking)
            {
                string filename = getFilenameFromTag(tag);
                if (filename.Length > 0)
                {
                    try
                    {
                        // Loads and attaches the file on first use and does nothing on later
                        // calls. If loading fails, no entry is stored, so the next lookup throws
                        // and is swallowed.
                        createSFXData(filename, sfxLoader);

                        SFX_DATA sfx_update = soundDataDictionary[filename];
                        if (sfx_update != null)
                        {
                            // Volume is set before the rewind so the mixer never reads the
                            // restarted sound at the previous tag's volume. Playing a sound that
                            // is already playing restarts it from the start instead of
                            // overlapping.
                            sfx_update.sample.Volume = getVolumeFromTag(tag);
                            sfx_update.sample.Position = 0;
                            sfx_update.currentPlayingTag = tag;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        public bool isSoundPlaying(string tag)
        {
            if (SoundWorking)
            {
                string filename = getFilenameFromTag(tag);
                if (filename.Length > 0)
                {
                    try
                    {
                        // ContainsKey avoids the throwing indexer, so a tag whose file was never
                        // loaded reports false.
                        if (soundDataDictionary.ContainsKey(filename))
                        {
                            SFX_DATA sfx_update = soundDataDictionary[filename];
                            if ((sfx_update != null) && (sfx_update.sample.Position < sfx_update.sample.Length))
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception) { }
                }
                return false;
            }
            return false;
        }

        //Wave Out

        private bool CreateWaveOut()
        {
            // Releases any earlier device and its MP3 streams first; this dereferences mp3Data, so
            // initMP3 must have run.
            CloseWaveOut();
            // Desired device buffering in milliseconds; lower values react sooner to Play and Stop
            // but risk dropouts.
            int latency = 200;
            waveOut = new WaveOutEvent() { DesiredLatency = latency };
            // With AutoStop off, the mixer keeps returning data when all inputs are exhausted. The
            // device therefore runs continuously, and a sample rewound later is heard without
            // restarting playback.
            mixer = new WaveMixerStream32() { AutoStop = false };
            try 
            { 
                waveOut.Init(mixer); 
            }
            catch (Exception) 
            { 
                // On failure initAudio leaves soundCreated false, and the new waveOut and mixer
                // stay assigned.
                return false; 
            }
            // Starts pulling from the mixer now; the device keeps running until CloseWaveOut.
            waveOut.Play();
            return true;
        }

        private void CloseWaveOut()
        {
            // The streams are removed from the mixer before the device is stopped and disposed.
            stopMp3(Audio.MP3_MUSIC);
            stopMp3(Audio.MP3_ENVIRONMENT);
            stopMp3(Audio.MP3_SFX);

            if (waveOut != null)
            {
                waveOut.Stop();
            }
            if (waveOut != null)
            {
                waveOut.Dispose();
                waveOut = null;
            }
        }

        /// <summary>
        /// Meant to be called regularly: it disposes MP3 streams that have reached their end, so
        /// isMP3Playing and isMP3Paused report the channel as empty. Paused channels are skipped
        /// because pauseMp3 parks the stream at its end, which would otherwise look finished.
        /// </summary>
        public void update()
        {
            int i = 0;
            foreach (MP3Data mp3d in mp3Data)
            {
                if ((mp3d.mp3Stream != null) && (!mp3d.mp3Paused))
                {
                    if (!isMP3Playing(i))
                    {
                        stopMp3(i);
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Rebuilds the configuration tables from audio.txt, which is organised as
        /// "--volumegroups", "--soundtags" and "--sounds" sections. It also empties the
        /// loaded-sample table, so the next Play of each tag loads its file again.
        /// </summary>
        public void loadAudio()
        {
            volumeGroupsDictionary.Clear();
            soundTagsDictionary.Clear();
            soundsDictionary.Clear();
            soundDataDictionary.Clear();

            // Runs of spaces or tabs give empty tokens, which the filter below drops.
            char[] lineSeparator = { ' ', '\t' };
            string line = "";
            int state = 0;

            System.IO.StreamReader file = null;
            try
            {
                if (file == null)
                {
                    file = File.OpenText(Path.Combine(Application.StartupPath, "assets", "sfx", "audio.txt"));
                    // Sound data is read from this resource file; loadToMem falls back to loose
                    // files only when the loader is null.
                    sfxLoader = new ResourceLoader(Path.Combine("Assets", "SFX", "SFX.resources"));
                }

                if (file == null) { return; }
                while (true)
                {
                    // The whole line is lower-cased, so tags, file names and section headers are
                    // case-insensitive. An empty file makes ReadLine return null, and the catch
                    // below ends the load with empty tables.
                    line = file.ReadLine().ToLowerInvariant();

                    // Any line containing "##" is skipped entirely, even when text comes before
                    // the marker.
                    if (!line.Contains("##"))
                    {
                        // A header only switches the section. state starts at 0, so lines before
                        // any header are read as volume groups.
                        if (line.Contains("--volumegroups"))
                        {
                            state = 0;
                        }
                        else if (line.Contains("--soundtags"))
                        {
                            state = 1;
                        }
                        else if (line.Contains("--sounds"))
                        {
                            state = 2;
                        }
                        else
                        {
                            string[] parts = line.Split(lineSeparator);
                            List<string> validParts = new List<string>();
                            foreach (string val in parts)
                            {
                                int digit = 0;
                                // Keeps tokens longer than one character, or single digits. For
                                // example, "click ui.wav x 5" keeps "click", "ui.wav" and "5".
                                if ((val.Length > 1) || ((val.Length == 1) && (int.TryParse(val, out digit))))
                                {
                                    validParts.Add(val);
                                }
                            }

                            switch (state)
                            {
                                case 0://volumegroups
                                    {
                                        // Needs exactly a name and a percent. A non-numeric
                                        // percent makes Convert.ToInt32 throw, which aborts the
                                        // rest of the file but keeps the entries already read.
                                        if (validParts.Count == 2)
                                        {
                                            AUDIO_VolumeGroup tempVG = new AUDIO_VolumeGroup();
                                            tempVG.tag = validParts[0].ToLowerInvariant();
                                            tempVG.volume = (Convert.ToInt32(validParts[1]) / 100f);
                                            // A later line with the same name overwrites the
                                            // earlier one, here and in the other two sections.
                                            volumeGroupsDictionary[tempVG.tag] = tempVG;
                                        }
                                        break;
                                    }
                                case 1://soundtags
                                    {
                                        if ((validParts.Count >= 2) && (validParts.Count <= 4))
                                        {
                                            AUDIO_SoundTags tempST = new AUDIO_SoundTags();
                                            tempST.tag = validParts[0].ToLowerInvariant();
                                            tempST.filename = validParts[1].ToLowerInvariant();
                                            if (validParts.Count >= 3)
                                            {
                                                tempST.volumegroup = validParts[2].ToLowerInvariant();

                                                if (validParts.Count >= 4)
                                                {
                                                    // A percent is only read when a group token comes
                                                    // before it.
                                                    tempST.volume = (Convert.ToInt32(validParts[3]) / 100f);
                                                }
                                            }
                                            soundTagsDictionary[tempST.tag] = tempST;
                                        }
                                        break;
                                    }
                                case 2://sounds
                                    {
                                        if ((validParts.Count >= 2) && (validParts.Count <= 4))
                                        {
                                            AUDIO_Sound tempS = new AUDIO_Sound();
                                            tempS.tag = validParts[0].ToLowerInvariant();

                                            string fileOrTag = validParts[1].ToLowerInvariant();
                                            // The second token decides the form: a name containing
                                            // ".wav" or ".mp3" is a file, anything else is a
                                            // sound-tag reference.
                                            if ((fileOrTag.Contains(".wav")) || (fileOrTag.Contains(".mp3")))
                                            {
                                                tempS.filename = fileOrTag;
                                                if (validParts.Count >= 3)
                                                {
                                                    tempS.volumegroup = validParts[2].ToLowerInvariant();

                                                    if (validParts.Count >= 4)
                                                    {
                                                        tempS.volume = (Convert.ToInt32(validParts[3]) / 100f);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                tempS.soundtag = fileOrTag;

                                                // A tag reference takes only a percent as its third
                                                // token; with four tokens neither group nor volume
                                                // is set.
                                                if (validParts.Count == 3)
                                                {
                                                    tempS.volume = (Convert.ToInt32(validParts[2]) / 100f);
                                                }
                                            }
                                            soundsDictionary[tempS.tag] = tempS;
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                    // End of stream is tested after the line is handled, so the final line is not
                    // lost.
                    if (file.EndOfStream) { break; }
                }
                file.Close();
            }
            catch (Exception)
            {
                // Any parse or read error ends the load here, keeping the entries read so far.
                try 
                { 
                    if (file != null) { file.Close(); } 
                }
                catch (Exception) { }
                return;
            }
        }

        /// <summary>
        /// Frees every sample whose position has reached its end: each is detached from the mixer,
        /// its streams are disposed, and it is dropped from the table. The next Play reloads it
        /// through createSFXData.
        /// </summary>
        public void unloadUnplayingSounds()
        {
            List<string> toRemoveFromMemory = new List<string>();

            foreach (KeyValuePair<string, Audio.SFX_DATA> kvp in soundDataDictionary)
            {
                if (kvp.Value.sample.isFinished())
                {
                    // Keys are collected and removed after the loop because removing from a
                    // Dictionary during foreach throws.
                    toRemoveFromMemory.Add(kvp.Key);
                    kvp.Value.sample.Position = kvp.Value.sample.Length;
                    mixer.RemoveInputStream(kvp.Value.sample);
                    kvp.Value.sample.clear();
                    kvp.Value.sample = null;
                }
            }
            if (toRemoveFromMemory.Count > 0)
            {
                foreach (string str in toRemoveFromMemory)
                {
                    soundDataDictionary.Remove(str);
                }
                // Forces a collection so the released sample buffers are reclaimed straight away.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Resolves a tag case-insensitively: a direct file name wins, otherwise the referenced
        /// sound tag's file is used. An unknown tag or unknown sound tag gives "", which the
        /// callers treat as nothing to do.
        /// </summary>
        public string getFilenameFromTag(string tag)
        {
            try
            {
                if (soundsDictionary.ContainsKey(tag.ToLowerInvariant()))
                {
                    Audio.AUDIO_Sound sound = soundsDictionary[tag.ToLowerInvariant()];
                    if (sound.filename.Length > 0)
                    {
                        return sound.filename;
                    }
                    else if (soundTagsDictionary.ContainsKey(sound.soundtag))
                    {
                        Audio.AUDIO_SoundTags soundTag = soundTagsDictionary[sound.soundtag];
                        return soundTag.filename;
                    }
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Multiplies the factors along the tag's chain and clamps to [0, 1]. A direct sound uses
        /// its own group; a tag reference uses the sound tag's volume and that tag's group. For
        /// example, sound 50, tag 80 and group 50 give 0.5 × 0.8 × 0.5 = 0.2, and a master of 0.5
        /// then gives 0.1. An unknown tag throws inside the try and keeps 1.0.
        /// </summary>
        public float getVolumeFromTag(string tag)
        {
            float volume = 1.0f;
            try
            {
                Audio.AUDIO_Sound sound = soundsDictionary[tag.ToLowerInvariant()];

                volume *= sound.volume;
                if (sound.soundtag.Length > 0)
                {
                    if (soundTagsDictionary.ContainsKey(sound.soundtag))
                    {
                        Audio.AUDIO_SoundTags soundTag = soundTagsDictionary[sound.soundtag];
                        volume *= soundTag.volume;
                        if (soundTag.volumegroup.Length > 0 && volumeGroupsDictionary.ContainsKey(soundTag.volumegroup))
                        {
                            Audio.AUDIO_VolumeGroup volumeGroup = volumeGroupsDictionary[soundTag.volumegroup];
                            volume *= volumeGroup.volume;
                        }
                    }
                }
                else
                {
                    if ((sound.volumegroup.Length > 0) && volumeGroupsDictionary.ContainsKey(sound.volumegroup))
                    {
                        Audio.AUDIO_VolumeGroup volumeGroup = volumeGroupsDictionary[sound.volumegroup];
                        volume *= volumeGroup.volume;
                    }
                }
            }
            catch (Exception) { }

            // Clamping happens before the master is applied, so the master scales the already
            // clamped value.
            if(volume>1.0f){volume=1.0f;}
            else if(volume<0.0f){volume=0.0f;}

            // Only "volumeonly_environment" uses the environment master; the two other named tags
            // and all remaining tags use the SFX master.
            if ((tag.ToLowerInvariant() == "volumeonly_rank") || (tag.ToLowerInvariant() == "volumeonly_battle"))
            {
                MP3Data data = mp3Data[Audio.MP3_SFX];
                volume *= data.masterMP3Volume;
            }
            else if (tag.ToLowerInvariant() == "volumeonly_environment")
            {
                MP3Data data = mp3Data[Audio.MP3_ENVIRONMENT];
                volume *= data.masterMP3Volume;
            }
            else
            {
                MP3Data data = mp3Data[Audio.MP3_SFX];
                volume *= data.masterMP3Volume;
            }

            return volume;
        }

        /// <summary>
        /// Loads a file at most once. The full path is built only for the loose-file fallback,
        /// while the table key stays the name as given, which loadAudio has already lower-cased.
        /// </summary>
        public void createSFXData(string filename, ResourceLoader sfxLoader)
        {
            try
            {
                if (!soundDataDictionary.ContainsKey(filename))
                {
                    string lowerfilename = filename;
                    filename = Path.Combine(Application.StartupPath, "Assets", "SFX", filename);
                    Audio.SFX_DATA sfx = new SFX_DATA();
                    sfx.soundType = -1;
                    sfx.defaultVolume = 1.0f;
                    sfx.sample = loadToMem(filename, sfxLoader);
                    // The sample stays attached until unloadUnplayingSounds removes it. The
                    // AudioSample constructor already parks it at its end, so it joins the mixer
                    // silent.
                    mixer.AddInputStream(sfx.sample);
                    soundDataDictionary[lowerfilename] = sfx;

                    Stop(lowerfilename);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Detaches and releases every sample held in sfx, then replaces the array with an empty
        /// one.
        /// </summary>
        private void removeSFXData()
        {
            foreach (SFX_DATA s in sfx)
            {
                mixer.RemoveInputStream(s.sample);
                s.sample.clear();
            }
            sfx = new SparseArray();
        }


        private ResourceLoader sfxLoader;

        /// <summary>
        /// Closing the loader makes later loads, until loadAudio runs again, read loose files.
        /// </summary>
        private void closeSFXLoader()
        {
            if (sfxLoader != null)
            {
                sfxLoader.Close();
                sfxLoader = null;
            }

        }

        /// <summary>
        /// Picks the decoder by ".wav" in the name and looks the data up by the bare name without
        /// directory or extension, e.g. ".../Assets/SFX/click.wav" becomes "click". Returns null on
        /// any failure.
        /// </summary>
        private AudioSample loadToMem(string filename, ResourceLoader sfxLoader)
        {
            if (sfxLoader == null) { return loadToMem(filename); }
            try
            {
                bool isWav = filename.ToLower().Contains(".wav");

                string resourceBaseFilename = Path.GetFileNameWithoutExtension(filename);

                Stream stream = null;
                if (isWav)
                {

                    stream = sfxLoader.LoadSFX(resourceBaseFilename);
                }
                else
                {
                    stream = sfxLoader.LoadSFXMP3(resourceBaseFilename);
                }
                return new AudioSample(stream, isWav);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Copies the whole file into a MemoryStream, so the file handle is closed at once and the
        /// AudioSample owns the in-memory copy. Returns null on any failure.
        /// </summary>
        public AudioSample loadToMem(string filename)
        {
            try
            {
                FileStream fs = File.OpenRead(filename);

                byte[] buffer = new byte[fs.Length];

                fs.Read(buffer, 0, buffer.Length);
                fs.Close();

                MemoryStream ms = new MemoryStream(buffer);

                return new AudioSample(ms, filename.ToLower().Contains(".wav"));
            }
            catch (Exception) { }
            return null;
        }


        //MP3 Stuff

        public void initMP3()
        {
            // Fresh slots reset paused state and master volumes to 1.0 each time initAudio runs.
            mp3Data[MP3_MUSIC] = new MP3Data();
            mp3Data[MP3_ENVIRONMENT] = new MP3Data();
            mp3Data[MP3_SFX] = new MP3Data();
        }

        
        



        /// <summary>
        /// Replaces whatever stream the channel holds. The path is used as given, unlike sound
        /// effects, which are resolved under Assets/SFX. Any failure is swallowed and leaves the
        /// channel empty.
        /// </summary>
        public void playMp3(string filename, float volume, int channel)
        {
            if ((soundCreated) && (channel < mp3Data.Length))
            {
                MP3Data data = mp3Data[channel];
                if (data.mp3Stream != null)
                {
                    stopMp3(channel);
                }
                try
                {
                    WaveStream mp3Reader = new NAudio.Wave.Mp3FileReader(filename);
                    WaveStream pcmStream = WaveFormatConversionStream.CreatePcmStream(mp3Reader);
                    // The mixer takes 44100 Hz only, as AudioSample gives it.
                    if (pcmStream.WaveFormat.SampleRate != 44100)
                    {
                        // Only the sample rate is forced to 44100 Hz at 16 bits; the channel count
                        // is kept.
                        pcmStream = new WaveFormatConversionStream(new WaveFormat(44100, 16, pcmStream.WaveFormat.Channels), pcmStream);
                    }
                    WaveStream blockAlignedStream = new BlockAlignReductionStream(pcmStream);
                    // WaveChannel32 turns the PCM into the 32-bit float form the mixer combines,
                    // the same form AudioSample produces.
                    data.mp3Stream = new WaveChannel32(blockAlignedStream);
                    data.mp3Stream.Position = 0;

                    mixer.AddInputStream(data.mp3Stream);
                    data.mp3Stream.Position = 0;


                    data.currentMp3Volume = volume;
                    // Track volume times channel master, e.g. 0.8 × 0.5 = 0.4.
                    data.mp3Stream.Volume = data.currentMp3Volume * data.masterMP3Volume;
                    data.mp3Paused = false;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise it updates the SFX channel master,
        /// and through it any SFX MP3 stream. It then recomputes each still-playing sample from its
        /// last tag, because getVolumeFromTag multiplies this master in. Idle samples get the new
        /// value on their next Play.
        /// </summary>
        public void setSFXMasterVolume(float masterVolume)
        {
            MP3Data data = mp3Data[MP3_SFX];
            if (data.masterMP3Volume != masterVolume)
            {
                setMP3MasterVolume(masterVolume, MP3_SFX);
                foreach (KeyValuePair<string, Audio.SFX_DATA> kvp in soundDataDictionary)
                {
                    if (kvp.Value.sample.Position < kvp.Value.sample.Length)
                    {
                        kvp.Value.sample.Volume = getVolumeFromTag(kvp.Value.currentPlayingTag);
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the environment MP3 channel; a sample already playing under
        /// "volumeonly_environment" keeps its volume until it is played again.
        /// </summary>
        public void setEnvironmentalMasterVolume(float masterVolume)
        {
            MP3Data data = mp3Data[MP3_ENVIRONMENT];
            if (data.masterMP3Volume != masterVolume)
            {
                setMP3MasterVolume(masterVolume, MP3_ENVIRONMENT);
            }
        }

        /// <summary>
        /// Returns the channel master, not the track volume or the effective product.
        /// </summary>
        public float getMP3Volume(int channel)
        {
            MP3Data data = mp3Data[channel];
            return data.masterMP3Volume;
        }

        /// <summary>
        /// Uses the live stream volume when a stream exists, so a value set through
        /// setCurrentMP3Volume shows here; otherwise it returns the product the next playMp3 would
        /// start from.
        /// </summary>
        public float getCurrentMP3Volume(int channel)
        {
            MP3Data data = mp3Data[channel];
            if (data.mp3Stream != null)
            {
                return data.mp3Stream.Volume;
            }
            return (data.currentMp3Volume * data.masterMP3Volume);
        }

        /// <summary>
        /// Sets the stream volume directly without updating currentMp3Volume, so a later
        /// setMP3MasterVolume recomputes from the track volume given to playMp3 and replaces this
        /// value. With no stream it does nothing.
        /// </summary>
        public void setCurrentMP3Volume(float volume, int channel)
        {
            MP3Data data = mp3Data[channel];
            if (data.mp3Stream != null)
            {
                data.mp3Stream.Volume = volume;
            }
        }

        /// <summary>
        /// The master is stored even when no stream exists, so the next playMp3 on this channel
        /// uses it; a playing or paused stream is updated at once.
        /// </summary>
        public void setMP3MasterVolume(float masterVolume, int channel)
        {
            MP3Data data = mp3Data[channel];

            data.masterMP3Volume = masterVolume;
            if (isMP3Playing(channel) || isMP3Paused(channel))
            {
                data=mp3Data[channel];
                data.mp3Stream.Volume = data.currentMp3Volume * data.masterMP3Volume;
            }
        }

        /// <summary>
        /// False for a paused channel too, because pauseMp3 parks the stream at its end.
        /// </summary>
        public bool isMP3Playing(int channel)
        {
            if ((soundCreated) && (channel < mp3Data.Length))
            {
                MP3Data data = mp3Data[channel];
                if ((data.mp3Stream != null)&&(data.mp3Stream.Position<data.mp3Stream.Length))
                {
                    return true;
                }
            }
            return false;
        }

        public void stopMp3(int channel)
        {
            MP3Data data = mp3Data[channel];
            if (data.mp3Stream != null)
            {
                // The stream is detached before it is disposed so the mixer does not read from a
                // disposed stream.
                mixer.RemoveInputStream(data.mp3Stream);
                data.mp3Stream.Dispose();
                data.mp3Stream = null;
            }
        }

        /// <summary>
        /// Remembers the read position and seeks to the end, which silences the stream while it
        /// stays attached to the mixer.
        /// </summary>
        public void pauseMp3(int channel)
        {
            MP3Data data = mp3Data[channel];
            if ((data.mp3Stream != null)&&(!data.mp3Paused))
            {
                data.mp3Paused = true;
                data.mp3Position = data.mp3Stream.Position;
                data.mp3Stream.Position = data.mp3Stream.Length;
            }
        }

        public void resumeMp3(int channel)
        {
            MP3Data data = mp3Data[channel];
            // Only a channel paused through pauseMp3 that still has a stream is restored to the
            // saved position.
            if (data.mp3Paused)
            {
                if (data.mp3Stream != null)
                {
                    data.mp3Stream.Position = data.mp3Position;
                    data.mp3Paused = false;
                }
            }
        }

        public bool isMP3Paused(int channel)
        {
            MP3Data data = mp3Data[channel];
            if ((data.mp3Stream != null)&&(data.mp3Paused))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The stream must have the same wave format as the other inputs; nothing in Audio removes
        /// it again.
        /// </summary>
        public void addToMixer(WaveStream stream)
        {
            mixer.AddInputStream(stream);
        }
    }

    /// <summary>
    /// A wav or mp3 held in memory, exposed as a mixer input. It is decoded to PCM, converted to
    /// 44100 Hz 16-bit and wrapped in WaveChannel32. It starts muted and parked at its end, and it
    /// owns and releases its source stream.
    /// </summary>
    public class AudioSample : WaveStream
    {
        private WaveOffsetStream offsetStream;
        private WaveChannel32 channelStream;
        private Stream sourceMemStream;
        private float volume;

        public AudioSample(Stream sourceStream, bool wav)
        {
            sourceMemStream = sourceStream;
            WaveStream readerStream = null;
            if (wav)
            {
                readerStream = new WaveFileReader(sourceStream);
            }
            else
            {
                readerStream = new Mp3FileReader(sourceStream);
            }

            // Compressed input such as MP3 frames is decoded to PCM first;
            // BlockAlignReductionStream lets reads and seeks land on any byte position.
            if (readerStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm)
            {
                readerStream = WaveFormatConversionStream.CreatePcmStream(readerStream);
                readerStream = new BlockAlignReductionStream(readerStream);
            }
            // Converts when either the bit depth or the rate differs, keeping the channel count.
            if ((readerStream.WaveFormat.BitsPerSample != 16) || (readerStream.WaveFormat.SampleRate != 44100))
            {
                WaveFormat format = new WaveFormat(44100, 16, readerStream.WaveFormat.Channels);
                readerStream = new WaveFormatConversionStream(format, readerStream);
            }

            if (wav)
            {
                offsetStream = new WaveOffsetStream(readerStream);
                channelStream = new WaveChannel32(offsetStream);
            }
            else
            {
                channelStream = new WaveChannel32(readerStream);
            }
            // Audio.Play sets Volume before rewinding, so nothing is heard until then even though
            // the volume field already reads 1.0.
            channelStream.Volume = 0f;
            volume = 1.0f;
            Position = Length;
        }

        public override int BlockAlign
        {
            get { return channelStream.BlockAlign; }
        }

        public override WaveFormat WaveFormat
        {
            get { return channelStream.WaveFormat; }
        }

        public override long Length
        {
            get { return channelStream.Length; }
        }

        public override long Position
        {
            get { return channelStream.Position; }
            set { channelStream.Position = value; }
        }

        /// <summary>
        /// True once the read position reaches or passes the end, which is also the state Stop and
        /// pauseMp3 leave streams in.
        /// </summary>
        public bool isFinished()
        {
            if (channelStream.Position >= channelStream.Length)
            {
                return true;
            }
            return false;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return channelStream.Read(buffer, offset, count);
        }

        public override bool HasData(int count)
        {
            return channelStream.HasData(count);
        }

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                channelStream.Volume = volume;
            }
        }

        /// <summary>
        /// Disposes the chain from the outermost stream down to the source buffer and nulls each
        /// field, so a second call does nothing. After this, Length, Position and Read can no
        /// longer be used.
        /// </summary>
        public void clear()
        {
            if (channelStream != null)
            {
                channelStream.Close();
                channelStream.Dispose();
                channelStream = null;
            }
            if (offsetStream != null)
            {
                offsetStream.Close();
                offsetStream.Dispose();
                offsetStream = null;
            }
            if (sourceMemStream != null)
            {
                sourceMemStream.Close();
                sourceMemStream.Dispose();
                sourceMemStream = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            clear();
            base.Dispose(disposing);
        }
    }

    public class UVImageLoader
    {
        /// <summary>
        /// loadUVData returns the sheet's file name, which is resolved next to the UV file. Each
        /// listed rectangle at (xOfset, yOfset) with its width and height is copied into its own
        /// 32-bit ARGB bitmap. The caller owns the returned images.
        /// </summary>
        public static System.Drawing.Image[] loadImagesFromUV(string filename)
        {
            UVSpriteLoaderOriginal uvLoader = new UVSpriteLoaderOriginal();
            
            string sourceImageFilename = uvLoader.loadUVData(filename);
            string directoryname = Path.GetDirectoryName(filename);
            System.Drawing.Bitmap sourceImage = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(Path.Combine(directoryname, sourceImageFilename));

            System.Drawing.Graphics sourceImageGraphics = System.Drawing.Graphics.FromImage(sourceImage);

            ArrayList spriteList = uvLoader.getSpriteList();

            List<System.Drawing.Image> images = new List<System.Drawing.Image>();

            //copy each frame
            foreach (TextureAreaDataOriginal tad in spriteList)
            {
                System.Drawing.Bitmap frame = new System.Drawing.Bitmap(tad.width, tad.height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame);

                System.Drawing.Rectangle cropBounds = new System.Drawing.Rectangle(tad.xOfset, tad.yOfset, tad.width, tad.height);
                System.Drawing.Rectangle destBounds = new System.Drawing.Rectangle(0, 0, tad.width, tad.height);
                g.DrawImage(sourceImage, destBounds, cropBounds, System.Drawing.GraphicsUnit.Pixel);

                g.Dispose();
                images.Add(frame);
            }

            sourceImageGraphics.Dispose();
            sourceImage.Dispose();

            return images.ToArray();
        }

        /// <summary>
        /// Same cropping as loadImagesFromUV, but the UV data comes as bytes and the sheet as an
        /// image. The passed image is disposed before returning, so the caller must not use it
        /// afterwards. It must be a Bitmap, or the cast throws.
        /// </summary>
        public static System.Drawing.Image[] loadImagesFromUVResourceFile(byte[] uv, System.Drawing.Image sourceImage)
        {
            UVSpriteLoaderOriginal uvLoader = new UVSpriteLoaderOriginal();

            uvLoader.loadUVData(uv);
            
            System.Drawing.Bitmap sourceImageBitmap = (System.Drawing.Bitmap)sourceImage;

            System.Drawing.Graphics sourceImageGraphics = System.Drawing.Graphics.FromImage(sourceImageBitmap);

            ArrayList spriteList = uvLoader.getSpriteList();

            List<System.Drawing.Image> images = new List<System.Drawing.Image>();

            //copy each frame
            foreach (TextureAreaDataOriginal tad in spriteList)
            {
                System.Drawing.Bitmap frame = new System.Drawing.Bitmap(tad.width, tad.height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame);

                System.Drawing.Rectangle cropBounds = new System.Drawing.Rectangle(tad.xOfset, tad.yOfset, tad.width, tad.height);
                System.Drawing.Rectangle destBounds = new System.Drawing.Rectangle(0, 0, tad.width, tad.height);
                g.DrawImage(sourceImageBitmap, destBounds, cropBounds, System.Drawing.GraphicsUnit.Pixel);

                g.Dispose();
                images.Add(frame);
            }

            sourceImageGraphics.Dispose();
            sourceImageBitmap.Dispose();

            return images.ToArray();
        }
    }
}

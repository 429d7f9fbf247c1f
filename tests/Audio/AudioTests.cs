/*
 * Runs the DXGraphics Audio class end to end, with real playback. Each test builds a fresh Audio,
 * starts it and requires SoundWorking, and Dispose closes it again. The tests play effects by tag,
 * drive the MP3 channels and the master volumes, and check the results. Most effects come from the
 * pack, and folder.wav is loaded from the folder. Tests that wait for a sound or track to end poll
 * through AudioFolder.Within.
 */
using System;
using DXGraphics;
using Xunit;

/// <summary>
/// xUnit supplies the AudioFolder as the fixture of the Audio collection, so one folder is shared
/// by every test here, and tests in one collection never run in parallel.
/// </summary>
[Collection("Audio")]
public class AudioTests : IDisposable
{
    private readonly AudioFolder folder;
    private readonly Audio audio = new Audio();

    public AudioTests(AudioFolder folder)
    {
        this.folder = folder;
        // The test fails here, before any sound check, if initAudio leaves SoundWorking false.
        audio.initAudio();
        Assert.True(audio.SoundWorking);
    }

    public void Dispose()
    {
        audio.closeAudio();
    }

    [Fact]
    public void AudioTxtGivesTheThreeSectionsSkippingHashLinesAndOneLetterTokensUntilABadPercentage()
    {
        Assert.Equal("click.wav", audio.getFilenameFromTag("CLICK"));
        Assert.Equal("long.wav", audio.getFilenameFromTag("long"));
        Assert.Equal("boom.mp3", audio.getFilenameFromTag("boom"));
        // click: 50% of clicktag's 50% in group ui at 80%; hush: 50% in quiet at 5%.
        Assert.Equal(0.2f, audio.getVolumeFromTag("click"), 4);
        // Traced: 0.5 × 0.05 gives hush 0.025, just as 0.5 × 0.5 × 0.8 gives click 0.2.
        Assert.Equal(0.025f, audio.getVolumeFromTag("hush"), 4);
        // The tag after the bad percentage is never read, so it gives the empty string, as an
        // unknown tag does.
        Assert.Equal("", audio.getFilenameFromTag("late"));
    }

    [Fact]
    public void PlayFromThePackRunsUntilTheMixerHasReadTheSampleThrough()
    {
        audio.Play("click");
        audio.Play("boom");
        Assert.True(audio.isSoundPlaying("click"));
        Assert.True(audio.isSoundPlaying("boom"));
        // 0.5 s at 22050 Hz mono, made 44100 Hz, then stereo 32-bit float; 24 frames of 1152 samples.
        Assert.Equal(176400, AudioFolder.Sample(audio, "click.wav").Length);
        // Traced: 0.5 s × 44100 frames × 2 channels × 4 bytes gives the 176400 above, and each MP3
        // frame adds 1152 stereo frames of 8 bytes.
        Assert.Equal(24 * 1152 * 8, AudioFolder.Sample(audio, "boom.mp3").Length);
        // Both effects must stop once the mixer has read them through, and the last Play shows
        // that a finished effect can start again.
        Assert.True(AudioFolder.Within(() => !audio.isSoundPlaying("click") && !audio.isSoundPlaying("boom")));
        audio.Play("click");
        Assert.True(audio.isSoundPlaying("click"));
    }

    [Fact]
    public void PlayOfAnEffectLoadedFromTheFolder()
    {
        audio.createSFXData("folder.wav", null);
        audio.Play("folder");
        Assert.True(audio.isSoundPlaying("folder"));
        Assert.True(AudioFolder.Within(() => !audio.isSoundPlaying("folder")));
    }

    [Fact]
    public void StopSilencesAPlayingEffect()
    {
        audio.Play("long");
        Assert.True(audio.isSoundPlaying("long"));
        audio.Stop("long");
        Assert.False(audio.isSoundPlaying("long"));
    }

    [Fact]
    public void InterfaceSoundsPlayOnlyWithInterfaceClicksOn()
    {
        audio.InterfaceClicks = false;
        audio.playInterfaceSound("long");
        Assert.False(audio.isSoundPlaying("long"));
        audio.InterfaceClicks = true;
        audio.playInterfaceSound("long");
        Assert.True(audio.isSoundPlaying("long"));
    }

    [Fact]
    public void VolumeIsSoundTimesTagTimesGroupClampedThenTheChannelMaster()
    {
        // Until a master is changed, boom's volume is its own 1.
        Assert.Equal(1f, audio.getVolumeFromTag("boom"), 4);
        audio.setSFXMasterVolume(0.5f);
        audio.setEnvironmentalMasterVolume(0.25f);
        // Traced: click 0.2 × 0.5 = 0.1 and boom 1 × 0.5 = 0.5; the volumeonly_ tags give just the
        // SFX master and the environmental master.
        Assert.Equal(0.1f, audio.getVolumeFromTag("click"), 4);
        Assert.Equal(0.5f, audio.getVolumeFromTag("boom"), 4);
        Assert.Equal(0.5f, audio.getVolumeFromTag("volumeonly_battle"), 4);
        Assert.Equal(0.25f, audio.getVolumeFromTag("volumeonly_environment"), 4);
    }

    [Fact]
    public void SfxMasterVolumeRescalesAPlayingEffect()
    {
        audio.Play("long");
        // The playing sample's own volume is read, so the new master must reach a sound that is
        // already playing.
        Assert.Equal(1f, AudioFolder.Sample(audio, "long.wav").Volume, 4);
        audio.setSFXMasterVolume(0.5f);
        Assert.Equal(0.5f, AudioFolder.Sample(audio, "long.wav").Volume, 4);
    }

    [Fact]
    public void Mp3ChannelPlaysPausesResumesAndStopsWithItsVolumes()
    {
        audio.playMp3(folder.Music, 0.8f, Audio.MP3_MUSIC);
        Assert.True(audio.isMP3Playing(Audio.MP3_MUSIC));
        Assert.Equal(0.8f, audio.getCurrentMP3Volume(Audio.MP3_MUSIC), 4);
        audio.setMP3MasterVolume(0.5f, Audio.MP3_MUSIC);
        // The master is kept apart from the track volume: 0.8 × 0.5 gives the current 0.4.
        Assert.Equal(0.5f, audio.getMP3Volume(Audio.MP3_MUSIC), 4);
        Assert.Equal(0.4f, audio.getCurrentMP3Volume(Audio.MP3_MUSIC), 4);

        audio.pauseMp3(Audio.MP3_MUSIC);
        // A pause is seen only after update runs, while a resume is seen at once.
        audio.update();
        Assert.True(audio.isMP3Paused(Audio.MP3_MUSIC));
        Assert.False(audio.isMP3Playing(Audio.MP3_MUSIC));
        audio.resumeMp3(Audio.MP3_MUSIC);
        Assert.False(audio.isMP3Paused(Audio.MP3_MUSIC));
        Assert.True(audio.isMP3Playing(Audio.MP3_MUSIC));

        audio.setCurrentMP3Volume(0.1f, Audio.MP3_MUSIC);
        Assert.Equal(0.1f, audio.getCurrentMP3Volume(Audio.MP3_MUSIC), 4);
        audio.stopMp3(Audio.MP3_MUSIC);
        Assert.False(audio.isMP3Playing(Audio.MP3_MUSIC));
        // Stopping drops the 0.1 set by hand, and the current volume reads 0.8 × 0.5 = 0.4 again.
        Assert.Equal(0.4f, audio.getCurrentMP3Volume(Audio.MP3_MUSIC), 4);
    }

    [Fact]
    public void UpdateDropsAFinishedTrack()
    {
        audio.playMp3(folder.ShortMusic, 0.5f, Audio.MP3_ENVIRONMENT);
        audio.setCurrentMP3Volume(0.2f, Audio.MP3_ENVIRONMENT);
        Assert.True(AudioFolder.Within(() => !audio.isMP3Playing(Audio.MP3_ENVIRONMENT)));
        // The finished track keeps its hand-set 0.2 until update drops it; after that the current
        // volume is the 0.5 it was played at.
        Assert.Equal(0.2f, audio.getCurrentMP3Volume(Audio.MP3_ENVIRONMENT), 4);
        audio.update();
        Assert.Equal(0.5f, audio.getCurrentMP3Volume(Audio.MP3_ENVIRONMENT), 4);
    }

    [Fact]
    public void A48kHzTrackJoinsTheMixerBesideAnEffectAndPlaysThrough()
    {
        audio.Play("click");
        audio.playMp3(folder.ShortMusic48k, 0.5f, Audio.MP3_MUSIC);
        Assert.True(AudioFolder.Within(() => !audio.isMP3Playing(Audio.MP3_MUSIC)));
    }

    [Fact]
    public void UnloadUnplayingSoundsDropsFinishedEffectsAndKeepsPlayingOnes()
    {
        audio.createSFXData("folder.wav", null);
        audio.Play("folder");
        audio.Play("long");
        Assert.True(AudioFolder.Within(() => !audio.isSoundPlaying("folder")));
        // By now folder has ended and is unloaded, while long is still playing and is kept.
        audio.unloadUnplayingSounds();
        Assert.True(audio.isSoundPlaying("long"));
        // Loaded again, folder.wav is looked for in the pack, which lacks it.
        audio.Play("folder");
        Assert.False(audio.isSoundPlaying("folder"));
    }

    [Fact]
    public void AnUnknownTagDoesNothing()
    {
        audio.Play("nosuch");
        audio.Stop("nosuch");
        Assert.False(audio.isSoundPlaying("nosuch"));
        Assert.Equal("", audio.getFilenameFromTag("nosuch"));
    }

    [Fact]
    public void CloseAudioSilencesUntilInitAudioRuns()
    {
        audio.Play("long");
        audio.playMp3(folder.Music, 1f, Audio.MP3_MUSIC);
        // closeAudio must stop both effects and MP3 tracks and clear SoundWorking; initAudio
        // brings back playback on the same object.
        audio.closeAudio();
        Assert.False(audio.SoundWorking);
        Assert.False(audio.isSoundPlaying("long"));
        Assert.False(audio.isMP3Playing(Audio.MP3_MUSIC));
        audio.initAudio();
        Assert.True(audio.SoundWorking);
        audio.Play("long");
        Assert.True(audio.isSoundPlaying("long"));
    }
}

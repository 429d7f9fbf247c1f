/* Stand-in for the Windows audio codec manager (msacm32.dll, acmFormatSuggest and acmStream*) that
 * NAudio's Mp3FileReader (through AcmMp3FrameDecompressor) and WaveFormatConversionStream decode
 * and convert through. A codec is not rebuilt: a stream from MP3 or PCM to PCM answers the format,
 * size and header calls, and turns each input into silence of the converted length: every MPEG
 * audio frame gives its own sample count, PCM its frame count at the new rate. So the readers'
 * frames, positions and lengths are the real ones. Only the calls those classes make are here.
 * Built by the DXGraphics project as libMsacm32.so, which Mono loads for NAudio's "Msacm32.dll"
 * imports. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALFLAG 10
#define MMSYSERR_INVALPARAM 11
#define ACMERR_NOTPOSSIBLE 512
#define ACMERR_UNPREPARED 514

#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55

#define ACM_FORMATSUGGESTF_WFORMATTAG 0x10000
#define ACM_FORMATSUGGESTF_NCHANNELS 0x20000
#define ACM_FORMATSUGGESTF_NSAMPLESPERSEC 0x40000
#define ACM_FORMATSUGGESTF_WBITSPERSAMPLE 0x80000
#define ACM_STREAMOPENF_QUERY 1
#define ACM_STREAMSIZEF_DESTINATION 1
#define ACM_STREAMCONVERTF_START 0x10
#define ACMSTREAMHEADER_STATUSF_DONE 0x10000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x20000

typedef struct
{
    uint16_t formatTag, channels;
    uint32_t samplesPerSec, avgBytesPerSec;
    uint16_t blockAlign, bitsPerSample;
} WaveFormat;

typedef struct
{
    uint32_t size, status;
    uintptr_t user;
    uint8_t *source;
    uint32_t sourceLength, sourceLengthUsed;
    uintptr_t sourceUser;
    uint8_t *dest;
    uint32_t destLength, destLengthUsed;
    uintptr_t destUser;
} StreamHeader;

typedef struct
{
    WaveFormat source, dest;
    /* Sample frames taken in (at the source rate) and given out since the stream started. */
    uint64_t framesIn, framesOut;
} Stream;

static void pcmFormat(WaveFormat *format, uint16_t channels, uint32_t rate, uint16_t bits)
{
    format->formatTag = WAVE_FORMAT_PCM;
    format->channels = channels;
    format->samplesPerSec = rate;
    format->bitsPerSample = bits;
    format->blockAlign = channels * bits / 8;
    format->avgBytesPerSec = rate * format->blockAlign;
}

uint32_t acmFormatSuggest(uintptr_t driver, const WaveFormat *source, WaveFormat *dest,
                          uint32_t destSize, uint32_t flags)
{
    if (source == NULL || dest == NULL || destSize < 16) return MMSYSERR_INVALPARAM;
    if ((flags & ACM_FORMATSUGGESTF_WFORMATTAG) && dest->formatTag != WAVE_FORMAT_PCM)
        return ACMERR_NOTPOSSIBLE;
    if (source->formatTag != WAVE_FORMAT_PCM && source->formatTag != WAVE_FORMAT_MPEGLAYER3)
        return ACMERR_NOTPOSSIBLE;
    uint16_t channels = (flags & ACM_FORMATSUGGESTF_NCHANNELS) ? dest->channels : source->channels;
    uint32_t rate = (flags & ACM_FORMATSUGGESTF_NSAMPLESPERSEC) ? dest->samplesPerSec : source->samplesPerSec;
    uint16_t bits = (flags & ACM_FORMATSUGGESTF_WBITSPERSAMPLE) ? dest->bitsPerSample
                  : (source->formatTag == WAVE_FORMAT_PCM ? source->bitsPerSample : 16);
    pcmFormat(dest, channels, rate, bits);
    if (destSize >= 18) memset((uint8_t *)dest + 16, 0, 2);
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamOpen(Stream **handle, uintptr_t driver, const WaveFormat *source,
                       const WaveFormat *dest, const void *filter, uintptr_t callback,
                       uintptr_t instance, uint32_t flags)
{
    if (source == NULL || dest == NULL) return MMSYSERR_INVALPARAM;
    if ((source->formatTag != WAVE_FORMAT_PCM && source->formatTag != WAVE_FORMAT_MPEGLAYER3)
        || dest->formatTag != WAVE_FORMAT_PCM || source->samplesPerSec == 0
        || dest->samplesPerSec == 0 || source->blockAlign == 0 || dest->blockAlign == 0
        || (source->formatTag == WAVE_FORMAT_MPEGLAYER3 && source->avgBytesPerSec == 0))
        return ACMERR_NOTPOSSIBLE;
    if (flags & ACM_STREAMOPENF_QUERY) return MMSYSERR_NOERROR;
    if (handle == NULL) return MMSYSERR_INVALPARAM;
    Stream *stream = calloc(1, sizeof(Stream));
    if (stream == NULL) return MMSYSERR_NOMEM;
    stream->source = *source;
    stream->dest = *dest;
    *handle = stream;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamClose(Stream *stream, uint32_t flags)
{
    if (stream == NULL) return MMSYSERR_INVALHANDLE;
    free(stream);
    return MMSYSERR_NOERROR;
}

/* The size of the other side of a conversion: frames by rate for PCM, bytes by the average rates
 * for MP3 (at least one frame of 1152 samples). */
uint32_t acmStreamSize(Stream *stream, uint32_t input, uint32_t *output, uint32_t flags)
{
    if (stream == NULL) return MMSYSERR_INVALHANDLE;
    if (output == NULL) return MMSYSERR_INVALPARAM;
    const WaveFormat *from = (flags & ACM_STREAMSIZEF_DESTINATION) ? &stream->dest : &stream->source;
    const WaveFormat *to = (flags & ACM_STREAMSIZEF_DESTINATION) ? &stream->source : &stream->dest;
    uint64_t size;
    if (stream->source.formatTag == WAVE_FORMAT_PCM)
    {
        uint64_t frames = input / from->blockAlign;
        size = (frames * to->samplesPerSec + from->samplesPerSec - 1) / from->samplesPerSec * to->blockAlign;
    }
    else
    {
        size = ((uint64_t)input * to->avgBytesPerSec + from->avgBytesPerSec - 1) / from->avgBytesPerSec;
        size += to->blockAlign - 1 - (size + to->blockAlign - 1) % to->blockAlign;
        if (!(flags & ACM_STREAMSIZEF_DESTINATION) && size < 1152u * to->blockAlign)
            size = 1152u * to->blockAlign;
    }
    if (size > UINT32_MAX) return ACMERR_NOTPOSSIBLE;
    *output = (uint32_t)size;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamPrepareHeader(Stream *stream, StreamHeader *header, uint32_t flags)
{
    if (stream == NULL) return MMSYSERR_INVALHANDLE;
    if (header == NULL || header->size < sizeof(StreamHeader)) return MMSYSERR_INVALPARAM;
    if (flags != 0) return MMSYSERR_INVALFLAG;
    header->status |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamUnprepareHeader(Stream *stream, StreamHeader *header, uint32_t flags)
{
    if (stream == NULL) return MMSYSERR_INVALHANDLE;
    if (header == NULL || header->size < sizeof(StreamHeader)) return MMSYSERR_INVALPARAM;
    if (!(header->status & ACMSTREAMHEADER_STATUSF_PREPARED)) return ACMERR_UNPREPARED;
    header->status &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Reads the MPEG audio frame header at p: its length in bytes and its samples, or 0 if p holds
 * no valid header. */
static uint32_t mpegFrame(const uint8_t *p, uint32_t *length)
{
    static const uint16_t bitrates[2][3][15] = {
        { { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
          { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
          { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 } },
        { { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
          { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
          { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 } } };
    static const uint32_t rates[3] = { 44100, 48000, 32000 };
    if (p[0] != 0xFF || (p[1] & 0xE0) != 0xE0) return 0;
    int version = (p[1] >> 3) & 3, layer = 4 - ((p[1] >> 1) & 3);
    int bitrateIndex = p[2] >> 4, rateIndex = (p[2] >> 2) & 3, padding = (p[2] >> 1) & 1;
    if (version == 1 || layer == 4 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3) return 0;
    int mpeg1 = version == 3;
    uint32_t rate = rates[rateIndex] >> (mpeg1 ? 0 : version == 2 ? 1 : 2);
    uint32_t bitrate = bitrates[mpeg1 ? 0 : 1][layer - 1][bitrateIndex] * 1000;
    if (layer == 1)
    {
        *length = (12 * bitrate / rate + padding) * 4;
        return 384;
    }
    uint32_t samples = (layer == 3 && !mpeg1) ? 576 : 1152;
    *length = samples / 8 * bitrate / rate + padding;
    return samples;
}

/* Takes every whole frame (PCM) or whole MPEG frame (MP3) of the input and writes the silence
 * that it converts to. */
uint32_t acmStreamConvert(Stream *stream, StreamHeader *header, uint32_t flags)
{
    if (stream == NULL) return MMSYSERR_INVALHANDLE;
    if (header == NULL || header->size < sizeof(StreamHeader)) return MMSYSERR_INVALPARAM;
    if (!(header->status & ACMSTREAMHEADER_STATUSF_PREPARED)) return ACMERR_UNPREPARED;
    if (flags & ACM_STREAMCONVERTF_START) stream->framesIn = stream->framesOut = 0;
    uint32_t used = 0;
    uint64_t frames = 0;
    if (stream->source.formatTag == WAVE_FORMAT_PCM)
    {
        frames = header->sourceLength / stream->source.blockAlign;
        used = (uint32_t)frames * stream->source.blockAlign;
    }
    else
    {
        uint32_t length = 0, samples;
        while (used + 4 <= header->sourceLength)
        {
            samples = mpegFrame(header->source + used, &length);
            if (samples == 0) used++;
            else if (used + length > header->sourceLength) break;
            else
            {
                frames += samples;
                used += length;
            }
        }
        if (used + 4 > header->sourceLength) used = header->sourceLength;
    }
    stream->framesIn += frames;
    uint64_t out = stream->framesIn * stream->dest.samplesPerSec / stream->source.samplesPerSec - stream->framesOut;
    if (out > header->destLength / stream->dest.blockAlign) out = header->destLength / stream->dest.blockAlign;
    stream->framesOut += out;
    uint32_t bytes = (uint32_t)out * stream->dest.blockAlign;
    memset(header->dest, stream->dest.bitsPerSample == 8 ? 0x80 : 0, bytes);
    header->sourceLengthUsed = used;
    header->destLengthUsed = bytes;
    header->status |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}

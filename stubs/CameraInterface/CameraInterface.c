/*
 * Stand-in for the gun's camera and its native capture library CameraInterface.so (V4L2).
 * No camera is here: the "device" is a binary PPM image (P6, 8 bits) or a folder of them, taken in
 * name order, served in turn as BGR frames. Only the functions that Lightgun.cs calls.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
    unsigned char *Data;
    int Size;
} videoframeBuffer;

typedef struct
{
    unsigned char **Frames;
    int FrameCount;
    int Current;
    int Size;
    unsigned char *Output;
    int Controls[8];
} Camera;

enum { ExposureAuto, Exposure, Brightness, Contrast, Saturation, Hue, WhiteBalanceAuto, WhiteBalance };

static int ReadNumber(FILE *File)
{
    int Character = fgetc(File);
    while (Character == '#' || Character == ' ' || Character == '\t' || Character == '\n' || Character == '\r')
    {
        if (Character == '#')
            while (Character != '\n' && Character != EOF) Character = fgetc(File);
        Character = fgetc(File);
    }
    int Number = -1;
    while (Character >= '0' && Character <= '9')
    {
        Number = (Number < 0 ? 0 : Number * 10) + Character - '0';
        Character = fgetc(File);
    }
    return Number;
}

/* Loads one frame as BGR, or returns NULL after saying why. */
static unsigned char *LoadFrame(const char *Path, unsigned int Width, unsigned int Height)
{
    FILE *File = fopen(Path, "rb");
    if (!File)
    {
        printf("Camera stand-in: cannot read %s\n", Path);
        return NULL;
    }
    char Magic[3] = {0};
    int FrameWidth = -1, FrameHeight = -1, MaxValue = -1;
    if (fread(Magic, 1, 2, File) == 2 && strcmp(Magic, "P6") == 0)
    {
        FrameWidth = ReadNumber(File);
        FrameHeight = ReadNumber(File);
        MaxValue = ReadNumber(File);
    }
    if (MaxValue != 255 || FrameWidth != (int)Width || FrameHeight != (int)Height)
    {
        printf("Camera stand-in: %s is not a %ux%u binary PPM with 8 bits a channel\n", Path, Width, Height);
        fclose(File);
        return NULL;
    }
    size_t Size = (size_t)Width * Height * 3;
    unsigned char *Frame = malloc(Size);
    if (fread(Frame, 1, Size, File) != Size)
    {
        printf("Camera stand-in: %s is too short\n", Path);
        free(Frame);
        fclose(File);
        return NULL;
    }
    fclose(File);
    for (size_t i = 0; i < Size; i += 3)
    {
        unsigned char Red = Frame[i];
        Frame[i] = Frame[i + 2];
        Frame[i + 2] = Red;
    }
    return Frame;
}

static int AddFrame(Camera *Cam, const char *Path, unsigned int Width, unsigned int Height)
{
    unsigned char *Frame = LoadFrame(Path, Width, Height);
    if (!Frame) return -1;
    Cam->Frames = realloc(Cam->Frames, sizeof(unsigned char *) * (Cam->FrameCount + 1));
    Cam->Frames[Cam->FrameCount++] = Frame;
    return 0;
}

int StopCamera(void *MegaBuffer);

int StartCamera(void **MegaBuffer, const char *device, unsigned int width, unsigned int height, const char *CameraVideoEncoding)
{
    Camera *Cam = calloc(1, sizeof(Camera));
    Cam->Size = width * height * 3;
    struct stat Info;
    int Result = 0;
    if (stat(device, &Info) != 0)
    {
        printf("Camera stand-in: cannot read %s\n", device);
        Result = -1;
    }
    else if (S_ISDIR(Info.st_mode))
    {
        struct dirent **Entries;
        int Count = scandir(device, &Entries, NULL, alphasort);
        for (int i = 0; i < Count; i++)
        {
            if (Entries[i]->d_name[0] != '.' && Result == 0)
            {
                char Path[4096];
                snprintf(Path, sizeof(Path), "%s/%s", device, Entries[i]->d_name);
                Result = AddFrame(Cam, Path, width, height);
            }
            free(Entries[i]);
        }
        if (Count >= 0) free(Entries);
        if (Result == 0 && Cam->FrameCount == 0)
        {
            printf("Camera stand-in: no frames in %s\n", device);
            Result = -1;
        }
    }
    else
    {
        Result = AddFrame(Cam, device, width, height);
    }
    fflush(stdout);
    if (Result != 0)
    {
        StopCamera(Cam);
        *MegaBuffer = NULL;
        return -1;
    }
    Cam->Output = malloc(Cam->Size);
    Cam->Current = -1;
    *MegaBuffer = Cam;
    return 0;
}

int StopCamera(void *MegaBuffer)
{
    Camera *Cam = MegaBuffer;
    if (!Cam) return -1;
    for (int i = 0; i < Cam->FrameCount; i++) free(Cam->Frames[i]);
    free(Cam->Frames);
    free(Cam->Output);
    free(Cam);
    return 0;
}

/* Lightgun writes into the frame it gets, so each call hands out a fresh copy of the stored frame. */
static videoframeBuffer CopyFrame(Camera *Cam)
{
    videoframeBuffer Buffer = {NULL, 0};
    if (!Cam) return Buffer;
    memcpy(Cam->Output, Cam->Frames[Cam->Current], Cam->Size);
    Buffer.Data = Cam->Output;
    Buffer.Size = Cam->Size;
    return Buffer;
}

videoframeBuffer GetFrame(void *MegaBuffer, int DecompressJpeg)
{
    Camera *Cam = MegaBuffer;
    if (Cam) Cam->Current = (Cam->Current + 1) % Cam->FrameCount;
    return CopyFrame(Cam);
}

videoframeBuffer GetFrameNonBlock(void *MegaBuffer, int DecompressJpeg)
{
    return GetFrame(MegaBuffer, DecompressJpeg);
}

videoframeBuffer DecodeNew(void *MegaBuffer)
{
    Camera *Cam = MegaBuffer;
    if (Cam && Cam->Current < 0) Cam->Current = 0;
    return CopyFrame(Cam);
}

static void SetControl(void *MegaBuffer, int Control, const char *Name, int ControlValue)
{
    Camera *Cam = MegaBuffer;
    if (Cam) Cam->Controls[Control] = ControlValue;
    printf("Camera %s %d\n", Name, ControlValue);
    fflush(stdout);
}

void SetCameraControlExposureAuto(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, ExposureAuto, "exposure auto", ControlValue); }
void SetCameraControlExposure(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, Exposure, "exposure", ControlValue); }
void SetCameraControlBrightness(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, Brightness, "brightness", ControlValue); }
void SetCameraControlContrast(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, Contrast, "contrast", ControlValue); }
void SetCameraControlSaturation(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, Saturation, "saturation", ControlValue); }
void SetCameraControlHue(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, Hue, "hue", ControlValue); }
void SetCameraControlWhiteBalanceAuto(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, WhiteBalanceAuto, "white balance auto", ControlValue); }
void SetCameraControlWhiteBalance(int ControlValue, void *MegaBuffer) { SetControl(MegaBuffer, WhiteBalance, "white balance", ControlValue); }

/*
 * Stand-in for the lightgun at the far end of its USB serial line, played on a pseudo-terminal.
 *   lightgun LINK CAMERANAME
 * makes LINK a link to its terminal, prints "ready", then prints every command that the driver sends
 * (170, cmd, a, b, c, d, 187) as one line, a position (40, 41) as "40 X=x Y=y". Each line on its standard
 * input is a list of byte values that it sends to the driver, as the gun does when it is used (120/121
 * trigger, 200/201/202 calibration, 254 and three button bytes).
 * It holds no licence key: it answers the handshake with bytes that are not the answer, and "false".
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static int Gun;
static int CalibrationX = 10000, CalibrationY = 10000;

static void ReadExactly(unsigned char *Buffer, int Count)
{
    int Got = 0;
    while (Got < Count)
    {
        int Result = read(Gun, Buffer + Got, Count - Got);
        if (Result <= 0) exit(1);
        Got += Result;
    }
}

static void WriteBytes(const unsigned char *Buffer, int Count)
{
    if (write(Gun, Buffer, Count) != Count) exit(1);
}

static void WriteNotTheAnswer(void)
{
    unsigned char Bytes[32];
    int Random = open("/dev/urandom", O_RDONLY);
    if (Random < 0 || read(Random, Bytes, 32) != 32) exit(1);
    close(Random);
    WriteBytes(Bytes, 32);
}

static void Command(const unsigned char *Data, const char *CameraName)
{
    unsigned char Reply[32];
    if (Data[1] == 40 || Data[1] == 41)
        printf("%d X=%d Y=%d\n", Data[1], Data[2] * 256 + Data[3], Data[4] * 256 + Data[5]);
    else
        printf("%d %d %d %d %d\n", Data[1], Data[2], Data[3], Data[4], Data[5]);
    switch (Data[1])
    {
    case 110:
        ReadExactly(Reply, 32);
        WriteNotTheAnswer();
        break;
    case 109:
        WriteNotTheAnswer();
        ReadExactly(Reply, 32);
        WriteBytes((const unsigned char *)"false\n", 6);
        break;
    case 102:
        memset(Reply, ' ', 15);
        memcpy(Reply, CameraName, strlen(CameraName) < 15 ? strlen(CameraName) : 15);
        WriteBytes(Reply, 15);
        break;
    case 104:
    case 105:
    {
        int Calibration = Data[1] == 104 ? CalibrationX : CalibrationY;
        Reply[0] = Calibration / 256;
        Reply[1] = Calibration % 256;
        WriteBytes(Reply, 2);
        break;
    }
    case 106:
        CalibrationX = Data[2] * 256 + Data[3];
        break;
    case 107:
        CalibrationY = Data[2] * 256 + Data[3];
        break;
    case 101:
        Reply[0] = 3;
        Reply[1] = 2;
        WriteBytes(Reply, 2);
        break;
    }
}

int main(int argc, char **argv)
{
    if (argc != 3)
    {
        fprintf(stderr, "usage: %s LINK CAMERANAME\n", argv[0]);
        return 2;
    }
    setvbuf(stdout, NULL, _IOLBF, 0);
    Gun = posix_openpt(O_RDWR | O_NOCTTY);
    if (Gun < 0 || grantpt(Gun) != 0 || unlockpt(Gun) != 0) return 1;
    const char *Terminal = ptsname(Gun);
    /* Keep the terminal open so that the line stays up between the driver's opens, and make it raw. */
    int Line = open(Terminal, O_RDWR | O_NOCTTY);
    struct termios Settings;
    tcgetattr(Line, &Settings);
    cfmakeraw(&Settings);
    tcsetattr(Line, TCSANOW, &Settings);
    unlink(argv[1]);
    if (symlink(Terminal, argv[1]) != 0)
    {
        perror(argv[1]);
        return 1;
    }
    printf("ready %s\n", Terminal);

    unsigned char Data[7];
    int Have = 0;
    struct pollfd Watched[2] = {{Gun, POLLIN, 0}, {0, POLLIN, 0}};
    char Input[1024];
    int InputLength = 0;
    for (;;)
    {
        if (poll(Watched, 2, -1) < 0) return 1;
        if (Watched[0].revents & POLLIN)
        {
            ReadExactly(Data + Have, 1);
            Have++;
            if (Data[0] != 170) Have = 0;
            if (Have == 7)
            {
                if (Data[6] == 187)
                {
                    Command(Data, argv[2]);
                    Have = 0;
                }
                else
                {
                    memmove(Data, Data + 1, 6);
                    Have = 6;
                    while (Have > 0 && Data[0] != 170)
                    {
                        memmove(Data, Data + 1, --Have);
                    }
                }
            }
        }
        if (Watched[1].revents & (POLLIN | POLLHUP))
        {
            int Result = read(0, Input + InputLength, sizeof(Input) - 1 - InputLength);
            if (Result <= 0)
            {
                Watched[1].fd = -1;
                continue;
            }
            InputLength += Result;
            char *End;
            while ((End = memchr(Input, '\n', InputLength)) != NULL)
            {
                *End = 0;
                unsigned char Bytes[256];
                int Count = 0;
                for (char *Item = strtok(Input, ", \t\r"); Item && Count < 256; Item = strtok(NULL, ", \t\r"))
                {
                    Bytes[Count++] = (unsigned char)atoi(Item);
                }
                WriteBytes(Bytes, Count);
                InputLength -= End + 1 - Input;
                memmove(Input, End + 1, InputLength);
            }
        }
    }
}

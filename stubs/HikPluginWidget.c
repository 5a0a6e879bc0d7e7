/*
 * Stand-in for the vendor's native HikPluginWidget.dll, which can't be had here.
 * It reaches no device and draws no panel: each of the three calls that
 * src/HPVUI.cs makes writes one line naming what it was given, to standard
 * output or appended to the file that the environment variable HPW_LOG names.
 * Built by stubs/HikPluginWidget.targets into libHikPluginWidget.so.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

/* Mirrors LorveVel.HPVUI.HPWInputParam field for field: enums and bools are 4-byte ints. */
typedef struct
{
    int iPluginType;
    int iUIType;
    int iDeviceSource;
    char szAddress[256];
    int iPort;
    char szUserName[64];
    char szPassword[64];
    char szARCID[64];
    char szDevSerial[32];
    char szAccountID[512];
    char szChannels[125];
    int iZoneNo;
    int iDeviceNo;
    char szStreamKey[16];
    char szAlarmTime[64];
    char szAlarmINFO[128];
    int bAutoPlayback;
    int bDisplayChannelPane;
    int bSyncPCTime;
    int bAutoTalk;
    int bHTTPS;
    int bHidePlatfConfig;
    int bUTCTime;
    int bAlarmOutput;
    int iLanguage;
} HPWInputParam;

static int s_iNextHandle = 0;

static void WriteLog(const char *szFormat, ...)
{
    const char *szPath = getenv("HPW_LOG");
    FILE *pLog = (szPath != NULL && szPath[0] != '\0') ? fopen(szPath, "a") : stdout;
    va_list args;
    if (pLog == NULL)
    {
        return;
    }
    va_start(args, szFormat);
    vfprintf(pLog, szFormat, args);
    va_end(args);
    if (pLog == stdout)
    {
        fflush(pLog);
    }
    else
    {
        fclose(pLog);
    }
}

int HPW_CreatePluginWidget(HPWInputParam *pParam)
{
    int iHandle = (pParam->szAddress[0] == '\0') ? -1 : s_iNextHandle++;
    WriteLog("HPW_CreatePluginWidget iPluginType=%d iUIType=%d iDeviceSource=%d szAddress=\"%s\" iPort=%d"
             " szUserName=\"%s\" szPassword=\"%s\" szARCID=\"%s\" szDevSerial=\"%s\" szAccountID=\"%s\""
             " szChannels=\"%s\" iZoneNo=%d iDeviceNo=%d szStreamKey=\"%s\" szAlarmTime=\"%s\" szAlarmINFO=\"%s\""
             " bAutoPlayback=%d bDisplayChannelPane=%d bSyncPCTime=%d bAutoTalk=%d bHTTPS=%d bHidePlatfConfig=%d"
             " bUTCTime=%d bAlarmOutput=%d iLanguage=%d return=%d\n",
             pParam->iPluginType, pParam->iUIType, pParam->iDeviceSource, pParam->szAddress, pParam->iPort,
             pParam->szUserName, pParam->szPassword, pParam->szARCID, pParam->szDevSerial, pParam->szAccountID,
             pParam->szChannels, pParam->iZoneNo, pParam->iDeviceNo, pParam->szStreamKey, pParam->szAlarmTime,
             pParam->szAlarmINFO, pParam->bAutoPlayback, pParam->bDisplayChannelPane, pParam->bSyncPCTime,
             pParam->bAutoTalk, pParam->bHTTPS, pParam->bHidePlatfConfig, pParam->bUTCTime, pParam->bAlarmOutput,
             pParam->iLanguage, iHandle);
    return iHandle;
}

int HPW_ShowPluginWidget(void *hWnd, int iHandle)
{
    WriteLog("HPW_ShowPluginWidget hWnd=%p iHandle=%d\n", hWnd, iHandle);
    return 0;
}

void HPW_DestroyPluginWidget(int iHandle)
{
    WriteLog("HPW_DestroyPluginWidget iHandle=%d\n", iHandle);
}

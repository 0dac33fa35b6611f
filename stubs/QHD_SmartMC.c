/* Stand-in for the health-card reader device, not the vendor's QHD_SmartMC.dll.
   The reader is the text file QHD_SmartMC.card in the current directory: while it exists the
   reader is connected, and its first line is the card's info as the reader gives it. */
#include <stdio.h>
#include <string.h>

#define CARD_FILE "QHD_SmartMC.card"
#define TEXT_SIZE 999

int QHD_OpenPort(char *oErrMsg)
{
    FILE *card = fopen(CARD_FILE, "r");
    if (card == NULL)
    {
        strcpy(oErrMsg, "reader not connected: no " CARD_FILE);
        return 1;
    }
    fclose(card);
    return 0;
}

int QHD_ReadCard(char *oInfo, char *oErrMsg)
{
    FILE *card = fopen(CARD_FILE, "r");
    oInfo[0] = '\0';
    if (card != NULL)
    {
        if (fgets(oInfo, TEXT_SIZE, card) == NULL)
            oInfo[0] = '\0';
        fclose(card);
    }
    oInfo[strcspn(oInfo, "\r\n")] = '\0';
    if (oInfo[0] == '\0')
    {
        strcpy(oErrMsg, "no card in the reader");
        return 1;
    }
    return 0;
}

int QHD_ClosePort(char *oErrMsg)
{
    return 0;
}

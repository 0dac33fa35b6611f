/* Stand-in for the insurance-card reader device, not the vendor's dkSICARD.dll.
   The reader is the text file dkSICARD.card in the current directory: line 1 is the card data as
   the reader returns it ('|'-separated, card number first), line 2 the ID number, line 3 the name. */
#include <stdio.h>
#include <string.h>

#define CARD_FILE "dkSICARD.card"
#define TEXT_SIZE 999

int iDOpenPort(int iReaderPort, void **iReaderHandle, char *oErrMsg)
{
    FILE *card = fopen(CARD_FILE, "r");
    if (card == NULL)
    {
        strcpy(oErrMsg, "reader not connected: no " CARD_FILE);
        return 1;
    }
    *iReaderHandle = card;
    return 0;
}

static void read_line(FILE *card, char *text)
{
    if (fgets(text, TEXT_SIZE, card) == NULL)
        text[0] = '\0';
    text[strcspn(text, "\r\n")] = '\0';
}

int getCardNO_Ext(void *iReaderHandle, char *iCardNo, char *iIDno, char *iName, char *iERRInfo)
{
    FILE *card = iReaderHandle;
    rewind(card);
    read_line(card, iCardNo);
    read_line(card, iIDno);
    read_line(card, iName);
    if (iCardNo[0] == '\0')
    {
        strcpy(iERRInfo, "no card in the reader");
        return 1;
    }
    return 0;
}

int iDCloseReader(void *iReaderHandle, char *oErrMsg)
{
    if (iReaderHandle != NULL)
        fclose(iReaderHandle);
    return 0;
}

/*
 * Stand-in for the FY6450L USB IO card driver (FY6450L.DLL / FY6450L_64.dll), not the vendor's
 * driver: one simulated card, number 0, whose 4 outputs are wired back to its 4 inputs, with a
 * small EEPROM and a rising-edge counter on each input. Every function answers -1 for an error.
 * Build: gcc -shared -fPIC -o libFY6450L_64.so FY6450L.c
 */
#define CHANNELS 4
#define EEPROM_WORDS 64

static struct
{
    int open;
    int outputs;
    int counters[CHANNELS];
    unsigned short eeprom[EEPROM_WORDS];
} card;

static int valid(void *hDevice)
{
    return hDevice == (void *)&card && card.open;
}

static int set_outputs(int dodata)
{
    int ch;
    for (ch = 0; ch < CHANNELS; ch++)
    {
        if (!(card.outputs & (1 << ch)) && (dodata & (1 << ch)))
            card.counters[ch]++;
    }
    card.outputs = dodata & ((1 << CHANNELS) - 1);
    return 0;
}

void *FY6450L_OpenDevice(int Devnum)
{
    if (Devnum != 0)
        return (void *)-1;
    card.open = 1;
    return &card;
}

int FY6450L_CloseDevice(void *hDevice)
{
    if (!valid(hDevice))
        return -1;
    card.open = 0;
    return 0;
}

int FY6450L_DI(void *hDevice)
{
    return valid(hDevice) ? card.outputs : -1;
}

int FY6450L_DI_Bit(void *hDevice, int dich)
{
    if (!valid(hDevice) || dich < 0 || dich >= CHANNELS)
        return -1;
    return (card.outputs >> dich) & 1;
}

int FY6450L_DO(void *hDevice, int dodata)
{
    return valid(hDevice) ? set_outputs(dodata) : -1;
}

int FY6450L_DO_Bit(void *hDevice, int dochdata, int doch)
{
    if (!valid(hDevice) || doch < 0 || doch >= CHANNELS)
        return -1;
    return set_outputs(dochdata ? card.outputs | (1 << doch) : card.outputs & ~(1 << doch));
}

int FY6450L_EEPROM_WR(void *hDevice, int wadr, int wdata)
{
    if (!valid(hDevice) || wadr < 0 || wadr >= EEPROM_WORDS)
        return -1;
    card.eeprom[wadr] = (unsigned short)wdata;
    return 0;
}

int FY6450L_EEPROM_RD(void *hDevice, int radr)
{
    if (!valid(hDevice) || radr < 0 || radr >= EEPROM_WORDS)
        return -1;
    return card.eeprom[radr];
}

/* cpol, the counting polarity, is not simulated: rising edges are counted */
int FY6450L_CNT_Rest(void *hDevice, int cntch, int cpol)
{
    if (!valid(hDevice) || cntch < 0 || cntch >= CHANNELS)
        return -1;
    card.counters[cntch] = 0;
    return 0;
}

int FY6450L_CNT_Read(void *hDevice, int cntch, int *cdata)
{
    if (!valid(hDevice) || cntch < 0 || cntch >= CHANNELS)
        return -1;
    cdata[0] = card.counters[cntch];
    return 0;
}

/*
 * Stand-in for eLink.dll, the fenroTix purchase engine that FenroTixManager calls.
 * The real engine is a billing and licence service; this one only lets the program run:
 * the engine loads, every purchase goes unpaid, the licence server refuses every serial,
 * no update is ever found and there is no Buy Now art.
 */
#include <stddef.h>

int eSellerInstall(void)
{
	return 1;
}

int eSellerPurchase(const char *webstoreRefNum, const char *skuID, const char *previewCertificate, void **serialNumber)
{
	*serialNumber = NULL;
	return 0;
}

int eSellerValidate(const char *publisherID, const char *activationSetID, const char *serialNumber)
{
	return 0;
}

void eSellerCheckForUpdate(const char *webstoreRefNum, const char *skuID, const char *previewCertificate)
{
}

int eSellerManualActivate(const char *publisherID, const char *activationSetID, const char *serialNumber, const char *titlePreface)
{
	return 0;
}

int LoadBuyNowImage(unsigned char *buffer, int bufferLength)
{
	return 0;
}

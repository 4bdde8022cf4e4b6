/* Stand-in for the device's aygshell.dll: SHOnPluginDataChange tells the home screen plug-in with that
   GUID to reload its icons; here it only says so. */
#include <stdio.h>

typedef struct { unsigned int data1; unsigned short data2, data3; unsigned char data4[8]; } GUID;

unsigned int SHOnPluginDataChange(const GUID *clsid)
{
	const unsigned char *d = clsid->data4;
	fprintf(stderr, "aygshell: SHOnPluginDataChange({%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X})\n",
		clsid->data1, clsid->data2, clsid->data3, d[0], d[1], d[2], d[3], d[4], d[5], d[6], d[7]);
	return 0;
}

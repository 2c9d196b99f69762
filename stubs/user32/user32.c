/* Stand-in for user32.dll's SystemParametersInfo, which the photo browser calls to make a
 * picture the desktop wallpaper; there is no Windows desktop here. Mono loads this library in
 * place of user32.dll (the dllmap in the program's config). It records the wallpaper path it is
 * given, appending it as a line to the file that WALLPAPER_RECORD names, or else printing it,
 * and answers success. */
#include <stdio.h>
#include <stdlib.h>

#define SPI_SETDESKWALLPAPER 20

int SystemParametersInfo(int action, int param, const char *value, int winIni)
{
	const char *record = getenv("WALLPAPER_RECORD");
	FILE *file;

	if (action != SPI_SETDESKWALLPAPER || value == NULL)
		return 0;

	file = record != NULL ? fopen(record, "a") : stdout;
	if (file == NULL)
		return 0;
	fprintf(file, "%s\n", value);
	if (file != stdout)
		fclose(file);
	else
		fflush(stdout);
	return 1;
}

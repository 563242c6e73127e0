/* Stand-in for Windows' difxapi.dll (Driver Install Frameworks), built as libdifxapi.so where
   there is no Windows: DriverPackagePreinstall checks the INF and reaches no driver store. */
#include <stdio.h>
#include <stdint.h>
#include <strings.h>

uint32_t DriverPackagePreinstall(const char *infPath, uint32_t flags)
{
  char line[1024];
  int found = 0;
  FILE *f = fopen(infPath, "r");
  if (!f)
    return 2; /* ERROR_FILE_NOT_FOUND */
  while (!found && fgets(line, sizeof line, f))
    found = !strncasecmp(line, "[Version]", 9);
  fclose(f);
  if (!found)
    return 0xE0000101; /* ERROR_SECTION_NOT_FOUND */
  printf("difxapi stand-in: preinstalled %s, flags %u\n", infPath, flags);
  fflush(stdout);
  return 0;
}

/* Stand-in for PowerPoint's POWERPNT.EXE: PowerPoint does not run here. It prints the file it was
   asked to open and stays running until it is killed. */
#include <stdio.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    printf("POWERPNT opens %s\n", argc > 1 ? argv[1] : "nothing");
    fflush(stdout);
    for (;;)
        pause();
}

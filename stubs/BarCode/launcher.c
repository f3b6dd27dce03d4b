/* Stand-in for BarCode.exe, the maker's barcode printing tool. A native program, so that its process
   is named BarCode as the real tool's is (FrmMain refuses a second start while one runs; a managed exe
   under Mono is named mono-sgen). It runs the stand-in window, BarCodeWindow.exe beside it, under mono
   with the same arguments and waits for it to close. */
#include <libgen.h>
#include <limits.h>
#include <stdio.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    char self[PATH_MAX], window[PATH_MAX + 32];
    ssize_t length = readlink("/proc/self/exe", self, sizeof self - 1);
    if (length < 0)
        return 1;
    self[length] = 0;
    snprintf(window, sizeof window, "%s/BarCodeWindow.exe", dirname(self));
    char *args[argc + 2];
    args[0] = "mono";
    args[1] = window;
    for (int i = 1; i < argc; i++)
        args[i + 1] = argv[i];
    args[argc + 1] = NULL;
    pid_t child = fork();
    if (child == 0) {
        execvp("mono", args);
        _exit(127);
    }
    int status = 0;
    waitpid(child, &status, 0);
    return WIFEXITED(status) ? WEXITSTATUS(status) : 1;
}

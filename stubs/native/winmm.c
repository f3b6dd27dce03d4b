/* placeholder: the winmm stand-in is written with issue 6 */
int waveOutGetNumDevs(void) { return 1; }

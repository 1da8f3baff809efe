/* Stand-in for the Windows kernel32 call that the service makes on a user token: no stand-in here hands out a
 * kernel handle, so there is none to close. */

int CloseHandle(void *hObject)
{
    (void)hObject;
    return 0;
}

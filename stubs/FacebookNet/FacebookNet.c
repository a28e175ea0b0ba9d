/* Stand-in for the native Facebook login library of the desktop build (FacebookNet.dll, called by WinNative): its
   login window (done when it is next polled) signs in the user from settings (environment variable SOCIAL_USER_ID,
   as the other social stand-ins; default 1) and hands back the address that Facebook's login redirects to, with an
   access token of that user ("<user id>.<key>", which the server stand-in's Graph API knows); its logout window
   signs out (no token). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* 0: no window; -1: a window just opened (the caller polls it on a later frame); 1: done */
static int done;
static char response[512];

void showLogin(const char *appId)
{
    const char *id = getenv("SOCIAL_USER_ID");
    snprintf(response, sizeof response, "https://www.facebook.com/connect/login_success.html#access_token=%s.%lx&expires_in=5183999",
             id && *id ? id : "1", (unsigned long)time(NULL));
    done = -1;
}

void showLogout(const char *appId, const char *token)
{
    response[0] = 0;
    done = -1;
}

int isDone(void)
{
    if (done < 0)
    {
        done = 1;
        return 0;
    }
    return done;
}

/* the caller frees the copy */
char *getToken(void) { return strdup(response); }

void unauthorizationToken(const char *token) { response[0] = 0; }

void closeLogin(void) { done = 0; }

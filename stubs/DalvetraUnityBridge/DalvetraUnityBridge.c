/* Stand-in for the native Dalvetra platform bridge (DalvetraUnityBridge): the signed-in platform user comes from
   settings (environment variables DALVETRA_USER_ID, DALVETRA_USER_NAME, DALVETRA_FIRST_NAME, DALVETRA_LAST_NAME,
   DALVETRA_GENDER, DALVETRA_AVATAR_URL, DALVETRA_BIRTHDAY, DALVETRA_ACCESS_CODE), and so are the user's platform friends
   (DALVETRA_FRIENDS: "id:name" entries separated by commas) and the store's prices (DALVETRA_PRICES); purchases are
   never paid. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*logger_fn)(const char *);
static logger_fn logger;

static const char *setting(const char *name, const char *fallback)
{
    const char *v = getenv(name);
    return v && *v ? v : fallback;
}

static void copy(const char *value, char *buffer, int size)
{
    if (buffer && size > 0)
    {
        strncpy(buffer, value, (size_t)size - 1);
        buffer[size - 1] = 0;
    }
}

unsigned int GetUserId(void) { return (unsigned int)strtoul(setting("DALVETRA_USER_ID", "1"), NULL, 10); }
unsigned char GetGender(void) { return (unsigned char)atoi(setting("DALVETRA_GENDER", "0")); }
void GetDalvetraUserName(char *b, int n) { copy(setting("DALVETRA_USER_NAME", "Player"), b, n); }
void GetAvatarUrl(char *b, int n) { copy(setting("DALVETRA_AVATAR_URL", ""), b, n); }
void GetFirstName(char *b, int n) { copy(setting("DALVETRA_FIRST_NAME", setting("DALVETRA_USER_NAME", "Player")), b, n); }
void GetLastName(char *b, int n) { copy(setting("DALVETRA_LAST_NAME", ""), b, n); }
void GetBirthdayDate(char *b, int n) { copy(setting("DALVETRA_BIRTHDAY", ""), b, n); }
void GetAccessCode(char *b, int n) { copy(setting("DALVETRA_ACCESS_CODE", ""), b, n); }
void RegisterLogger(logger_fn fn) { logger = fn; }

/* The index-th "id:name" entry of DALVETRA_FRIENDS (NULL past the end), its length in *len. */
static const char *friend_entry(int index, int *len)
{
    const char *p = setting("DALVETRA_FRIENDS", "");
    for (int i = 0; *p; i++)
    {
        const char *end = strchr(p, ',');
        int n = end ? (int)(end - p) : (int)strlen(p);
        if (i == index)
        {
            *len = n;
            return p;
        }
        p += end ? n + 1 : n;
    }
    return NULL;
}

int GetFriendsCount(void)
{
    int n = 0, len;
    while (friend_entry(n, &len)) n++;
    return n;
}

unsigned int GetFriendId(int index)
{
    int len;
    const char *e = friend_entry(index, &len);
    return e ? (unsigned int)strtoul(e, NULL, 10) : 0;
}

void GetFriendName(int index, char *b, int n)
{
    int len;
    const char *e = friend_entry(index, &len);
    const char *colon = e ? memchr(e, ':', (size_t)len) : NULL;
    char name[256] = "";
    if (colon)
    {
        int k = len - (int)(colon + 1 - e);
        if (k > 255) k = 255;
        memcpy(name, colon + 1, (size_t)k);
        name[k] = 0;
    }
    copy(name, b, n);
}

void Purchase(const char *productId, const char *additionalInfo)
{
    char msg[512];
    snprintf(msg, sizeof msg, "[DalvetraUnityBridge] purchase of %s not completed: unpaid", productId ? productId : "");
    if (logger) logger(msg);
}

void ConsumePurchase(const char *purchaseToken) { (void)purchaseToken; }

/* The store's price list: DALVETRA_PRICES, "productId=price" entries separated by commas; a product it doesn't list
   has no price (""). */
static const char *DEFAULT_PRICES = "com.fenbenix.kingsbounty.20gem=$1.99,com.fenbenix.kingsbounty.50gem=$4.99,"
    "com.fenbenix.kingsbounty.100gem=$9.99,com.fenbenix.kingsbounty.250and20gem=$24.99,"
    "com.fenbenix.kingsbounty.500gem=$49.99,com.fenbenix.kingsbounty.20and20gem=$1.99,"
    "com.fenbenix.kingsbounty.50and50gem=$4.99,com.fenbenix.kingsbounty.100and100gem=$9.99";

void GetProductsFormattedPrices(int nProducts, const char **products, char **prices, int capacity)
{
    const char *list = setting("DALVETRA_PRICES", DEFAULT_PRICES);
    for (int i = 0; i < nProducts; i++)
    {
        char price[64] = "";
        size_t n = strlen(products[i]);
        for (const char *p = list; p && *p; p = strchr(p, ',') ? strchr(p, ',') + 1 : NULL)
        {
            if (strncmp(p, products[i], n) == 0 && p[n] == '=')
            {
                size_t k = strcspn(p + n + 1, ",");
                if (k > sizeof price - 1) k = sizeof price - 1;
                memcpy(price, p + n + 1, k);
                price[k] = 0;
                break;
            }
        }
        copy(price, prices[i], capacity);
    }
}

void GetActivePurchasesTokens(int *nProducts, char **products, char **tokens, int capacity)
{
    (void)products; (void)tokens; (void)capacity;
    *nProducts = 0;
}

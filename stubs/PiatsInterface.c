/* Stand-in for the maker's native key library (PiatsInterface.dll / CPiatsClient.dll).
 * Not the real device: key passwords and numbers come from stubs/keys.txt, Encrypt/Decrypt
 * are a reversible XOR with the key written as hex, and the HTTP calls POST the JSON to the
 * given host, port and path with the service name and token as headers. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dlfcn.h>
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define WRONG_PASSWORD 940598213

static char ukey[64], skey[64];
static int last_error;

/* keys.txt beside this library. */
static const char *keys_file(void)
{
    static char path[4096];
    Dl_info info;
    char *slash;
    dladdr((void *)keys_file, &info);
    snprintf(path, sizeof path - 16, "%s", info.dli_fname);
    slash = strrchr(path, '/');
    strcpy(slash ? slash + 1 : path, "keys.txt");
    return path;
}

/* Finds the key line for the password; 0 when found. */
static int find_key(const char *password, char *u, char *s)
{
    char line[256], pw[64];
    FILE *f = fopen(keys_file(), "r");
    if (!f) return -1;
    while (fgets(line, sizeof line, f))
        if (line[0] != '#' && sscanf(line, "%63s %63s %63s", pw, u, s) == 3 && strcmp(pw, password) == 0) {
            fclose(f);
            return 0;
        }
    fclose(f);
    return WRONG_PASSWORD;
}

static void put(const char *text, char *buf, int *len)
{
    *len = (int)strlen(text);
    memcpy(buf, text, *len);
}

int Init(const char *ukey_password, const char *skey_password, char *ucode, int *ulen, char *scode, int *slen, char *err, int *errlen)
{
    char u[64], s[64];
    int ret = find_key(ukey_password, u, s);
    *ulen = *slen = *errlen = 0;
    if (ret != 0) {
        put("key password refused", err, errlen);
        return last_error = ret;
    }
    strcpy(ukey, u);
    strcpy(skey, s);
    put(ukey, ucode, ulen);
    put(skey, scode, slen);
    return 0;
}

int GetUkeyNo(const char *password, char *code, int *len, char *err, int *errlen)
{
    char u[64], s[64];
    int ret = find_key(password, u, s);
    *len = *errlen = 0;
    if (ret != 0) put("key password refused", err, errlen); else put(u, code, len);
    return ret;
}

int InitUkey(const char *password, char *code, int *len, char *err, int *errlen)
{
    return GetUkeyNo(password, code, len, err, errlen);
}

int InitSkey(const char *password, char *code, int *len, char *err, int *errlen)
{
    char u[64], s[64];
    int ret = find_key(password, u, s);
    *len = *errlen = 0;
    if (ret != 0) put("key password refused", err, errlen); else put(s, code, len);
    return ret;
}

int Encrypt(const char *data, const char *key, char *out, int *len)
{
    size_t n = strlen(data), k = strlen(key), i;
    if (k == 0) return -1;
    for (i = 0; i < n; i++)
        sprintf(out + 2 * i, "%02x", (unsigned char)(data[i] ^ key[i % k]));
    *len = (int)(2 * n);
    return 0;
}

int Decrypt(const char *data, const char *key, char *out, int *len)
{
    size_t n = strlen(data) / 2, k = strlen(key), i;
    unsigned int b;
    if (k == 0) return -1;
    for (i = 0; i < n; i++) {
        if (sscanf(data + 2 * i, "%2x", &b) != 1) return -1;
        out[i] = (char)(b ^ (unsigned char)key[i % k]);
    }
    *len = (int)n;
    return 0;
}

/* POSTs the JSON and returns the reply body, malloc'd and zero-terminated, or NULL. */
static char *post(const char *host, int port, const char *path, const char *json, const char *service, const char *token)
{
    struct addrinfo hints = {0}, *ai;
    char portText[16], *head, *reply = NULL, *body;
    size_t size = 0, cap = 4096;
    ssize_t got;
    int fd;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(portText, sizeof portText, "%d", port);
    if (getaddrinfo(host, portText, &hints, &ai) != 0) return NULL;
    fd = socket(ai->ai_family, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, ai->ai_addr, ai->ai_addrlen) != 0) {
        freeaddrinfo(ai);
        if (fd >= 0) close(fd);
        return NULL;
    }
    freeaddrinfo(ai);
    head = malloc(strlen(path) + strlen(host) + strlen(service) + strlen(token) + 256);
    sprintf(head, "POST %s HTTP/1.0\r\nHost: %s\r\nContent-Type: application/json; charset=utf-8\r\nserviceName: %s\r\ntokenId: %s\r\nContent-Length: %zu\r\n\r\n",
            path, host, service, token, strlen(json));
    send(fd, head, strlen(head), 0);
    send(fd, json, strlen(json), 0);
    free(head);
    reply = malloc(cap);
    while ((got = recv(fd, reply + size, cap - size - 1, 0)) > 0) {
        size += (size_t)got;
        if (cap - size < 1024) reply = realloc(reply, cap *= 2);
    }
    close(fd);
    reply[size] = 0;
    body = strstr(reply, "\r\n\r\n");
    if (!body) {
        free(reply);
        return NULL;
    }
    body = strdup(body + 4);
    free(reply);
    return body;
}

char *HttpRequestAct(const char *host, int port, const char *path, const char *json, const char *service)
{
    return post(host, port, path, json, service, "");
}

char *HttpRequestByIp(const char *host, int port, const char *path, const char *json, const char *service, const char *token)
{
    return post(host, port, path, json, service, token);
}

int HttpRequest(const char *host, int port, const char *path, const char *json, const char *service, char *out, int *len)
{
    char *reply = post(host, port, path, json, service, "");
    if (!reply) return -1;
    put(reply, out, len);
    free(reply);
    return 0;
}

int FreeMem(void *p)
{
    free(p);
    return 0;
}

int GetArrayLength(const char *p)
{
    return (int)strlen(p);
}

int Close(void)
{
    ukey[0] = skey[0] = 0;
    return 0;
}

int GetLastError(void)
{
    return last_error;
}

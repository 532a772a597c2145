/* Stand-in for the maker's native key library (PiatsInterface.dll / CPiatsClient.dll).
 * Not the real device: key passwords and numbers come from stubs/keys.txt, the file
 * certificate number from PiatsHttpPfxSign.pfx as the update service wrote it, Encrypt/Decrypt
 * are a reversible XOR with the key written as hex (an error, nothing written, when the output
 * array is too small), and the HTTP calls POST the JSON to the given host, port and path with
 * the service name and token as headers.
 * The C# hands each string over as a byte[] with neither a length nor a terminating zero; under
 * Mono the array's length sits in the word before its first element, which arg() reads. */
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
#define NO_CERTIFICATE 1433
#define CERTIFICATE_FAILED 1435

/* A file beside this library. */
static const char *beside(const char *name)
{
    static char path[4096];
    Dl_info info;
    char *slash;
    dladdr((void *)beside, &info);
    snprintf(path, sizeof path - 32, "%s", info.dli_fname);
    slash = strrchr(path, '/');
    strcpy(slash ? slash + 1 : path, name);
    return path;
}

/* The length of a byte[] argument, from the word Mono keeps before its first element. */
static size_t arg_len(const char *p)
{
    return ((const size_t *)p)[-1];
}

/* A zero-terminated copy of a byte[] argument; free it after use. */
static char *arg(const char *p)
{
    return strndup(p, arg_len(p));
}

static void put(const char *text, char *buf, int *len)
{
    *len = (int)strlen(text);
    memcpy(buf, text, *len);
}

/* The file certificate number; 0 when the certificate has been downloaded, else the error text. */
static int read_certificate(char *s, char *err, int *errlen)
{
    FILE *f = fopen(beside("PiatsHttpPfxSign.pfx"), "r");
    int found = 0;
    if (f) {
        found = fscanf(f, "%63s", s) == 1;
        fclose(f);
    }
    if (found) return 0;
    put("file certificate PiatsHttpPfxSign.pfx not downloaded", err, errlen);
    return -1;
}

/* Finds the key line for the password (a byte[] argument); 0 when found, else the error text. */
static int find_key(const char *password_arg, char *u, char *err, int *errlen)
{
    char line[256], pw[64], *password = arg(password_arg);
    int ret = WRONG_PASSWORD;
    FILE *f = fopen(beside("keys.txt"), "r");
    if (!f) ret = -1;
    else {
        while (ret != 0 && fgets(line, sizeof line, f))
            if (line[0] != '#' && sscanf(line, "%63s %63s", pw, u) == 2 && strcmp(pw, password) == 0) ret = 0;
        fclose(f);
    }
    free(password);
    if (ret != 0) put("key password refused", err, errlen);
    return ret;
}

int Init(const char *ukey_password, const char *skey_password, char *ucode, int *ulen, char *scode, int *slen, char *err, int *errlen)
{
    char u[64], s[64];
    int ret;
    *ulen = *slen = *errlen = 0;
    ret = find_key(ukey_password, u, err, errlen);
    if (ret != 0) return ret;
    if (read_certificate(s, err, errlen) != 0) return NO_CERTIFICATE;
    put(u, ucode, ulen);
    put(s, scode, slen);
    return 0;
}

int GetUkeyNo(const char *password, char *code, int *len, char *err, int *errlen)
{
    char u[64];
    int ret;
    *len = *errlen = 0;
    ret = find_key(password, u, err, errlen);
    if (ret == 0) put(u, code, len);
    return ret;
}

int InitUkey(const char *password, char *code, int *len, char *err, int *errlen)
{
    return GetUkeyNo(password, code, len, err, errlen);
}

int InitSkey(const char *password, char *code, int *len, char *err, int *errlen)
{
    char s[64];
    *len = *errlen = 0;
    if (read_certificate(s, err, errlen) != 0) return CERTIFICATE_FAILED;
    put(s, code, len);
    return 0;
}

int Encrypt(const char *data, const char *key, char *out, int *len)
{
    static const char digits[] = "0123456789abcdef";
    size_t n = arg_len(data), k = strnlen(key, arg_len(key)), i;
    unsigned char c;
    if (k == 0 || 2 * n > arg_len(out)) return -1;
    for (i = 0; i < n; i++) {
        c = (unsigned char)(data[i] ^ key[i % k]);
        out[2 * i] = digits[c >> 4];
        out[2 * i + 1] = digits[c & 15];
    }
    *len = (int)(2 * n);
    return 0;
}

/* The value of one hex digit, or -1. */
static int hex(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

int Decrypt(const char *data, const char *key, char *out, int *len)
{
    size_t n = arg_len(data) / 2, k = strnlen(key, arg_len(key)), i;
    int high, low;
    if (k == 0 || n > arg_len(out)) return -1;
    for (i = 0; i < n; i++) {
        high = hex(data[2 * i]);
        low = hex(data[2 * i + 1]);
        if (high < 0 || low < 0) return -1;
        out[i] = (char)((high << 4 | low) ^ (unsigned char)key[i % k]);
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

/* post() with zero-terminated copies of the byte[] arguments. */
static char *post_args(const char *host, int port, const char *path, const char *json, const char *service, const char *token)
{
    char *h = arg(host), *p = arg(path), *j = arg(json), *s = arg(service), *t = token ? arg(token) : strdup("");
    char *reply = post(h, port, p, j, s, t);
    free(h);
    free(p);
    free(j);
    free(s);
    free(t);
    return reply;
}

char *HttpRequestAct(const char *host, int port, const char *path, const char *json, const char *service)
{
    return post_args(host, port, path, json, service, NULL);
}

char *HttpRequestByIp(const char *host, int port, const char *path, const char *json, const char *service, const char *token)
{
    return post_args(host, port, path, json, service, token);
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
    return 0;
}

/*
 * Stand-in for the native Tachyon SDK library (tachyon_api) and the online game service behind
 * it, neither of which can be had here. A plain one-user service kept in this process: one
 * persona signs in through Steam, joins rooms, talks in them and to itself, and reads the game
 * properties of the config file given to Initialize. Only the exports that Jalmetro.TachyonNET's
 * wrappers call. Every call returns a new handle and queues its reply; RunCallbacks hands the
 * replies and notifications out on the calling thread. Reply structs match the C# layouts.
 */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { OK = 0, INVALID_PARAMETER = 1, NOT_AUTHENTICATED = 2, NOT_CONNECTED = 3, NOT_FOUND = 4 };
enum { MSG_PRIVATE = 0, MSG_ROOM = 1 };
enum { PROVIDER_STEAM = 2 };
enum { EVENT_ENTER = 1, EVENT_LEAVE = 2 };
/* Callback ids: the CallbackIdentity of each C# struct; the header-only chat replies have none there. */
enum {
    ID_AUTHENTICATE = 1, ID_PERSISTENT_CONNECTION = 2, ID_SERVER_IDENTITY = 3,
    ID_CHAT_NOTIFICATION = 16, ID_ROOM_PERSONA_NOTIFICATION = 17, ID_GAME_PROPERTY = 225,
    ID_JOIN_ROOM = 231, ID_ROOM_PERSONA_LIST = 232, ID_CHAT_REPLY = 233
};
enum { MAX_ROOMS = 64, MAX_PROPERTIES = 64, MAX_CALLBACKS = 64, LIST_CAPACITY = 50 };

typedef void (*tachyon_fn)(const void *data, bool ioFailure);

typedef struct { uint32_t size, type; uint64_t call; int32_t result; uint32_t attachmentHandle; } header_t;
typedef struct { uint8_t id[16]; int32_t providerType; uint16_t providerId, name; } persona_t;
typedef struct { header_t h; uint16_t identity, url; char strings[2048]; } server_identity_t;
typedef struct { header_t h; uint8_t personaId[16]; } authenticate_t;
typedef struct { header_t h; uint8_t roomId[16]; uint16_t roomName, messageOfTheDay; char strings[2048]; } join_room_t;
typedef struct {
    header_t h; persona_t personas[LIST_CAPACITY]; uint32_t offset, count, totalCount; char strings[6400];
} room_persona_list_t;
typedef struct {
    header_t h; int32_t messageType; uint8_t roomId[16]; uint64_t timestamp;
    persona_t destination, source; uint16_t body; char strings[2048];
} chat_notification_t;
typedef struct {
    header_t h; persona_t persona; uint8_t roomId[16]; uint64_t timestamp; int32_t eventType; char strings[2048];
} room_persona_notification_t;
typedef struct {
    header_t h; uint32_t count; struct { uint16_t key, value; } items[MAX_PROPERTIES]; char strings[12004];
} game_property_t;

typedef struct queued { struct queued *next; header_t *data; } queued_t;
typedef struct registered { struct registered *next; uint64_t call; tachyon_fn fn; } registered_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static bool initialized;
static uint64_t last_call;
static char identity[512];
static char *keys[MAX_PROPERTIES], *values[MAX_PROPERTIES];
static int property_count;
static queued_t *queue_head, **queue_tail = &queue_head;
static registered_t *call_results;
static struct { uint32_t id; tachyon_fn fn; } callbacks[MAX_CALLBACKS];
static int callback_count;
static bool signed_in, connected;
static uint64_t steam_id;
static uint8_t persona_id[16];
static uint8_t rooms[MAX_ROOMS][16];
static int room_count;

/* Copies s into a reply's string buffer and returns its offset there; text that doesn't fit is cut. */
static uint16_t pack(char *buffer, size_t capacity, size_t *used, const char *s)
{
    size_t at = *used, n;
    s = s ? s : "";
    n = strlen(s);
    if (at >= capacity)
        return (uint16_t)(capacity - 1);
    if (n > capacity - at - 1)
        n = capacity - at - 1;
    memcpy(buffer + at, s, n);
    buffer[at + n] = 0;
    *used = at + n + 1;
    return (uint16_t)at;
}

static void *new_reply(size_t size, uint32_t type, uint64_t call, int32_t result)
{
    header_t *h = calloc(1, size);
    h->size = (uint32_t)size;
    h->type = type;
    h->call = call;
    h->result = result;
    return h;
}

static void enqueue(void *data)
{
    queued_t *q = calloc(1, sizeof *q);
    q->data = data;
    *queue_tail = q;
    queue_tail = &q->next;
}

/* A new call handle, 0 while the library is not initialized. */
static uint64_t new_call(void)
{
    return initialized ? ++last_call : 0;
}

static void reply_header(uint64_t call, int32_t result)
{
    if (call)
        enqueue(new_reply(sizeof(header_t), ID_CHAT_REPLY, call, result));
}

static int chat_state(void)
{
    return !signed_in ? NOT_AUTHENTICATED : !connected ? NOT_CONNECTED : OK;
}

static int find_room(const uint8_t *room)
{
    for (int i = 0; i < room_count; i++)
        if (memcmp(rooms[i], room, 16) == 0)
            return i;
    return -1;
}

static void describe_persona(persona_t *p, char *strings, size_t capacity, size_t *used)
{
    char text[32];
    snprintf(text, sizeof text, "%llu", (unsigned long long)steam_id);
    memcpy(p->id, persona_id, 16);
    p->providerType = PROVIDER_STEAM;
    p->providerId = pack(strings, capacity, used, text);
    p->name = pack(strings, capacity, used, "");
}

static void notify_chat(int32_t type, const uint8_t *room, bool toPersona, const char *msg)
{
    chat_notification_t *n = new_reply(sizeof *n, ID_CHAT_NOTIFICATION, 0, OK);
    size_t used = 0;
    n->messageType = type;
    if (room)
        memcpy(n->roomId, room, 16);
    n->timestamp = (uint64_t)time(NULL);
    if (toPersona)
        describe_persona(&n->destination, n->strings, sizeof n->strings, &used);
    describe_persona(&n->source, n->strings, sizeof n->strings, &used);
    n->body = pack(n->strings, sizeof n->strings, &used, msg);
    enqueue(n);
}

static void notify_room_persona(const uint8_t *room, int32_t event)
{
    room_persona_notification_t *n = new_reply(sizeof *n, ID_ROOM_PERSONA_NOTIFICATION, 0, OK);
    size_t used = 0;
    describe_persona(&n->persona, n->strings, sizeof n->strings, &used);
    memcpy(n->roomId, room, 16);
    n->timestamp = (uint64_t)time(NULL);
    n->eventType = event;
    enqueue(n);
}

/* A room message reaches the room's members; this persona is the only one there can be. */
static uint64_t send_room(int32_t type, const uint8_t *room, const char *msg)
{
    uint64_t call = new_call();
    if (call) {
        int result = chat_state();
        if (result == OK && find_room(room) < 0)
            result = NOT_FOUND;
        reply_header(call, result);
        if (result == OK)
            notify_chat(type, room, false, msg);
    }
    return call;
}

/* A private message reaches its target only when that is this persona. */
static uint64_t send_private(bool toThisPersona, const char *msg)
{
    uint64_t call = new_call();
    if (call) {
        int result = chat_state();
        if (result == OK && !toThisPersona)
            result = NOT_FOUND;
        reply_header(call, result);
        if (result == OK)
            notify_chat(MSG_PRIVATE, NULL, true, msg);
    }
    return call;
}

static void reset(void)
{
    while (queue_head) {
        queued_t *q = queue_head;
        queue_head = q->next;
        free(q->data);
        free(q);
    }
    queue_tail = &queue_head;
    while (call_results) {
        registered_t *r = call_results;
        call_results = r->next;
        free(r);
    }
    for (int i = 0; i < property_count; i++) {
        free(keys[i]);
        free(values[i]);
    }
    property_count = callback_count = room_count = 0;
    initialized = signed_in = connected = false;
    steam_id = 0;
}

int32_t Initialize(uint32_t productId, const char *company, const char *game, const char *version, const char *configFile)
{
    (void)productId;
    int32_t result = OK;
    pthread_mutex_lock(&lock);
    reset();
    snprintf(identity, sizeof identity, "%s %s %s", company ? company : "", game ? game : "", version ? version : "");
    if (configFile && *configFile) {
        FILE *f = fopen(configFile, "r");
        char line[4096];
        if (!f)
            result = NOT_FOUND;
        while (f && property_count < MAX_PROPERTIES && fgets(line, sizeof line, f)) {
            line[strcspn(line, "\r\n")] = 0;
            char *eq = strchr(line, '=');
            if (!eq)
                continue;
            *eq = 0;
            keys[property_count] = strdup(line);
            values[property_count++] = strdup(eq + 1);
        }
        if (f)
            fclose(f);
    }
    initialized = result == OK;
    pthread_mutex_unlock(&lock);
    return result;
}

void Shutdown(void)
{
    pthread_mutex_lock(&lock);
    reset();
    pthread_mutex_unlock(&lock);
}

/* Takes the next reply that has a receiver; notifications nobody listens for are dropped. */
static header_t *next_dispatch(tachyon_fn *fn)
{
    for (queued_t **q = &queue_head; *q;) {
        header_t *data = (*q)->data;
        *fn = NULL;
        if (data->call) {
            for (registered_t **r = &call_results; *r; r = &(*r)->next)
                if ((*r)->call == data->call) {
                    registered_t *found = *r;
                    *fn = found->fn;
                    *r = found->next;
                    free(found);
                    break;
                }
        } else {
            for (int i = 0; i < callback_count; i++)
                if (callbacks[i].id == data->type)
                    *fn = callbacks[i].fn;
        }
        if (*fn || !data->call) {
            queued_t *taken = *q;
            *q = taken->next;
            if (!*q)
                queue_tail = q;
            free(taken);
            if (*fn)
                return data;
            free(data);
        } else {
            q = &(*q)->next;
        }
    }
    return NULL;
}

void RunCallbacks(void)
{
    for (;;) {
        tachyon_fn fn;
        pthread_mutex_lock(&lock);
        header_t *data = next_dispatch(&fn);
        pthread_mutex_unlock(&lock);
        if (!data)
            return;
        fn(data, false);
        free(data);
    }
}

void RegisterCallResult(tachyon_fn fn, uint64_t call)
{
    registered_t *r = calloc(1, sizeof *r);
    r->call = call;
    r->fn = fn;
    pthread_mutex_lock(&lock);
    r->next = call_results;
    call_results = r;
    pthread_mutex_unlock(&lock);
}

void RegisterCallback(tachyon_fn fn, uint32_t callbackId)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < callback_count && callbacks[i].id != callbackId)
        i++;
    if (i < MAX_CALLBACKS) {
        callbacks[i].id = callbackId;
        callbacks[i].fn = fn;
        if (i == callback_count)
            callback_count++;
    }
    pthread_mutex_unlock(&lock);
}

void UnregisterCallback(uint32_t callbackId)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < callback_count; i++)
        if (callbacks[i].id == callbackId)
            callbacks[i] = callbacks[--callback_count];
    pthread_mutex_unlock(&lock);
}

uint64_t GetTachyonServerIdentity(void)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        server_identity_t *r = new_reply(sizeof *r, ID_SERVER_IDENTITY, call, OK);
        const char *url = getenv("TACHYON_URL");
        size_t used = 0;
        r->identity = pack(r->strings, sizeof r->strings, &used, identity);
        r->url = pack(r->strings, sizeof r->strings, &used, url ? url : "localhost");
        enqueue(r);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

/* The persona id is made from the Steam id: its eight bytes, then eight zeros. */
uint64_t SteamAuthenticate(uint64_t steamId, const uint8_t *ticket, uint32_t size)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        authenticate_t *r = new_reply(sizeof *r, ID_AUTHENTICATE, call, ticket && size ? OK : INVALID_PARAMETER);
        if (r->h.result == OK) {
            steam_id = steamId;
            memset(persona_id, 0, 16);
            memcpy(persona_id, &steamId, 8);
            memcpy(r->personaId, persona_id, 16);
            signed_in = true;
        }
        enqueue(r);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t CreatePersistentConnection(void)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        connected = signed_in;
        enqueue(new_reply(sizeof(header_t), ID_PERSISTENT_CONNECTION, call, signed_in ? OK : NOT_AUTHENTICATED));
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t ClosePersistentConnection(void)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        connected = false;
        enqueue(new_reply(sizeof(header_t), ID_PERSISTENT_CONNECTION, call, OK));
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t JoinRoom(const uint8_t *roomId)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        join_room_t *r = new_reply(sizeof *r, ID_JOIN_ROOM, call, chat_state());
        if (r->h.result == OK && find_room(roomId) < 0 && room_count == MAX_ROOMS)
            r->h.result = INVALID_PARAMETER;
        if (r->h.result == OK) {
            /* The name comes from the meta room id's fields: kind, product, id. */
            uint32_t kind;
            uint16_t product, id;
            char name[64], welcome[128];
            size_t used = 0;
            memcpy(&kind, roomId, 4);
            memcpy(&product, roomId + 4, 2);
            memcpy(&id, roomId + 6, 2);
            snprintf(name, sizeof name, "Room %u-%u-%u", kind, product, id);
            snprintf(welcome, sizeof welcome, "Welcome to %s", name);
            if (find_room(roomId) < 0)
                memcpy(rooms[room_count++], roomId, 16);
            memcpy(r->roomId, roomId, 16);
            r->roomName = pack(r->strings, sizeof r->strings, &used, name);
            r->messageOfTheDay = pack(r->strings, sizeof r->strings, &used, welcome);
        }
        enqueue(r);
        if (r->h.result == OK)
            notify_room_persona(roomId, EVENT_ENTER);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t LeaveRoom(const uint8_t *roomId)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        int result = chat_state(), room = find_room(roomId);
        if (result == OK && room < 0)
            result = NOT_FOUND;
        reply_header(call, result);
        if (result == OK) {
            notify_room_persona(roomId, EVENT_LEAVE);
            memcpy(rooms[room], rooms[--room_count], 16);
        }
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t GetRoomPersonaList(const uint8_t *roomId, uint32_t offset, uint32_t count)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        room_persona_list_t *r = new_reply(sizeof *r, ID_ROOM_PERSONA_LIST, call, chat_state());
        if (r->h.result == OK) {
            uint32_t members = find_room(roomId) < 0 ? 0 : 1;
            size_t used = 0;
            r->offset = offset;
            r->totalCount = members;
            for (uint32_t i = offset; i < members && r->count < count && r->count < LIST_CAPACITY; i++)
                describe_persona(&r->personas[r->count++], r->strings, sizeof r->strings, &used);
        }
        enqueue(r);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t SendRoomChatMessage(const uint8_t *roomId, const char *msg)
{
    pthread_mutex_lock(&lock);
    uint64_t call = send_room(MSG_ROOM, roomId, msg);
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t SendPrivateChatMessage(const uint8_t *target, const char *msg)
{
    pthread_mutex_lock(&lock);
    uint64_t call = send_private(memcmp(target, persona_id, 16) == 0, msg);
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t SendPrivateChatMessageSteam(uint64_t steamId, const char *msg)
{
    pthread_mutex_lock(&lock);
    uint64_t call = send_private(steamId == steam_id, msg);
    pthread_mutex_unlock(&lock);
    return call;
}

/* This persona signed in through Steam, so no Galaxy id is its own. */
uint64_t SendPrivateChatMessageGalaxy(uint64_t galaxyId, const char *msg)
{
    (void)galaxyId;
    pthread_mutex_lock(&lock);
    uint64_t call = send_private(false, msg);
    pthread_mutex_unlock(&lock);
    return call;
}

/* A private message goes to the target persona, or to the persona of a Steam provider id. */
uint64_t SendChatMessage(int32_t type, const uint8_t *target, int32_t providerType, const char *providerId, const char *msg)
{
    pthread_mutex_lock(&lock);
    uint64_t call;
    if (type == MSG_PRIVATE) {
        bool toThisPersona = memcmp(target, persona_id, 16) == 0;
        if (providerType == PROVIDER_STEAM && providerId)
            toThisPersona = toThisPersona || strtoull(providerId, NULL, 10) == steam_id;
        call = send_private(toThisPersona, msg);
    } else {
        call = send_room(type, target, msg);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

static uint64_t answer_for_persona(const uint8_t *personaId)
{
    uint64_t call = new_call();
    int result = chat_state();
    if (result == OK && memcmp(personaId, persona_id, 16) != 0)
        result = NOT_FOUND;
    reply_header(call, result);
    return call;
}

uint64_t MutePersona(const uint8_t *personaId)
{
    pthread_mutex_lock(&lock);
    uint64_t call = answer_for_persona(personaId);
    pthread_mutex_unlock(&lock);
    return call;
}

uint64_t ReportPersona(const uint8_t *personaId, const uint8_t *roomId, int32_t reportType, const char *description)
{
    (void)roomId;
    (void)reportType;
    (void)description;
    pthread_mutex_lock(&lock);
    uint64_t call = answer_for_persona(personaId);
    pthread_mutex_unlock(&lock);
    return call;
}

/* One property, or every one when key is null; an unknown key gives none. */
uint64_t GetGameProperty(const char *key)
{
    pthread_mutex_lock(&lock);
    uint64_t call = new_call();
    if (call) {
        game_property_t *r = new_reply(sizeof *r, ID_GAME_PROPERTY, call, OK);
        size_t used = 0;
        for (int i = 0; i < property_count; i++) {
            if (key && strcmp(key, keys[i]) != 0)
                continue;
            r->items[r->count].key = pack(r->strings, sizeof r->strings, &used, keys[i]);
            r->items[r->count++].value = pack(r->strings, sizeof r->strings, &used, values[i]);
        }
        enqueue(r);
    }
    pthread_mutex_unlock(&lock);
    return call;
}

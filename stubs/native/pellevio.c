/*
 * Stand-in for the "pellevio" native plug-in: the duel engine behind EvviTor and the sprite
 * data behind SpriteMesh. Own code written from the callers, with small deterministic rules:
 *
 *  - Cards 0..50 (GetCardData): 0..30 creatures, 31..49 spells, 50 the cepter itself. A
 *    creature's cost, HP, power, speed, range, attack interval and flying follow from the id
 *    (card_stats). HP and power at a level are the game's rule (CardSpecParam.GetHp/GetSt): the
 *    level-1 value x1.1 (card_levelup_status_val1) for each level above 1, for both cepters' cards,
 *    exact and rounded half to even to the whole numbers the card info shows. What it attacks
 *    (ground, ground and air, air, only the base) is its row's target. A spell's cost follows from
 *    the id; its kind, amount, reach and seconds are its row. The master data's card table
 *    (cardNew.bytes) shows the same values at level 1.
 *  - SetupDuel: both books (shuffled with the seed), levels, HP (0 = 300 x 1.1^(level-1)) and
 *    the seed. Hands of four; the next card comes from the book 18 frames after a play, the
 *    played card goes to the back of the book.
 *  - Mana starts at 5 and grows to 10 (one per 120 frames; x1.4 / x1.6 while one / both lanes'
 *    frontline is on the border, i.e. at 50).
 *  - UseCard queues a play at a frame; it is made when that frame is simulated and only if its
 *    cost is paid. A creature appears in its lane between the own base and the frontline, walks
 *    to the other cepter, fights what it meets (ranged ones fire bullets) and hits the other
 *    cepter's HP. Spells: a hit on the one enemy creature nearest the point or on all in reach,
 *    or a lasting zone (an enchant) that each second hits the enemy creatures or heals the own
 *    ones in reach. Each cepter shoots at creatures near its base.
 *  - An input for a frame that has already been simulated (a late PvP input) makes the engine
 *    re-simulate from the start with the sorted input log (time, cepter, arrival).
 *  - The AI of a cepter (cepter 1 when SetupDuel's enemyAi is set, else SetCepterAi) picks a
 *    card, waits until it can pay, and then sets m_AiDecision* in that world only. Its parameter
 *    (PrepareSetupAiParam; 1 in the first quests .. 5 in the top arena) is its strength: it thinks
 *    again every 4.25 s at 1, a second quicker a step, every 0.25 s at 5.
 *  - The result: when a cepter's HP is gone, or at 10800 frames (m_Timeup, more HP wins).
 *  - Replay bytes (GetReplayData) = the setup plus the input log; SetupReplay plays them back.
 *
 * The simulation uses integers only (positions in 1/1000 units), so both peers of a PvP duel
 * and a replay compute the same duel on any CPU; floats are made only for the World copy.
 * SpriteMesh data: a blank placeholder (one plain tile) with the five motions that SpriteMesh
 * and HanimasterObject index.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t BOOL32;			/* C# bool as parameter or return: 4-byte BOOL */

/* ======================================================================================
 * Structures shared with C# (EvviTor.cs, SpriteMesh.cs): sequential, natural alignment
 * ====================================================================================== */

typedef struct {
	char name[32];
	int32_t cost;
	float unitLength, unitHeight;
	int16_t unitSize;
	uint8_t spellTarget, type;
	int32_t useRadius;
	int16_t useDistMin, useDistMax, unitBarPosY;
	uint8_t twin;
	int8_t defeatCry;
	float searchRadius, searchMinWalk, searchMinFly;
} CardDataCore;

typedef struct { int16_t baseId, level; } DuelCard;

typedef struct {
	char name[32];
	int32_t cardNum;
	uint32_t flag;
	DuelCard card[8];
} PlayerBook;

typedef struct {
	int16_t cardId, cardLevel, route, displayState;
	float x, y, z, hp, mhp;
	int8_t lockon, warpType;
	int16_t warpTime;
	uint8_t effectBit;
	int8_t motionId;
	int16_t motionTime;
} Creature;

typedef struct {
	int16_t cardId, graphic, route, displayState;
	float x, y, z, vx, vy, vz;
} Bullet;

typedef struct {
	int32_t cardId;
	int16_t route, displayState;
	float x, y, range;
} Enchant;

typedef struct { int16_t baseId, level; uint16_t serial; } Hand;

typedef struct {
	float mana;
	int32_t drawtime;
	float summonFrontline[2];
	int32_t creatureNum[2];
	Hand hand[4];
	uint32_t handNum;
	DuelCard nextHand;
	Creature self;
	Creature creature[30];
	Bullet bullet[50];
	Enchant enchant[10];
	int32_t aiHandPos, aiRoute, aiPosition;
} Cepter;

typedef struct {
	int32_t id;
	float x, y, z;
	int32_t arg0, arg1;
} Event;

typedef struct {
	int32_t time;
	int8_t gameResult;
	uint8_t timeup;
	int16_t reserved;
	uint32_t myCepterIndex;
	int32_t menuItemState[4];
	Cepter cepter[2];
	int32_t eventNum;
	Event event[20];
} World;

typedef struct { int32_t spriteNum, formNum, animNum, texWidth, texHeight, imageSize; } SpriteInfo;
typedef struct { int32_t spriteOffset, spriteNum, time; } SpriteForm;
typedef struct { int32_t formOffset, formNum; } SpriteAnim;

#define CHECK_SIZE(name, t, n) typedef char name[sizeof(t) == (n) ? 1 : -1]
CHECK_SIZE(check_card, CardDataCore, 72);
CHECK_SIZE(check_book, PlayerBook, 72);
CHECK_SIZE(check_creature, Creature, 36);
CHECK_SIZE(check_bullet, Bullet, 32);
CHECK_SIZE(check_enchant, Enchant, 20);
CHECK_SIZE(check_hand, Hand, 6);
CHECK_SIZE(check_cepter, Cepter, 2984);
CHECK_SIZE(check_event, Event, 24);
CHECK_SIZE(check_world, World, 6480);
CHECK_SIZE(check_info, SpriteInfo, 24);

/* ======================================================================================
 * Rules
 * ====================================================================================== */

#define CARD_MAX	50		/* hand cards 0..49; 50 = the cepter itself */
#define CEPTER_CARD	50
#define HAND_MAX	4
#define BOOK_MAX	8
#define UNIT_MAX	30
#define SHOT_MAX	50
#define ZONE_MAX	10
#define EVENT_MAX	20
#define GAME_FRAMES	10800		/* 180 s */
#define LANE		100000		/* lane length, 1/1000 units: x runs -50 .. +50 */
#define BASE_REACH	3000		/* a creature this close to the other base hits the cepter */
#define MANA_UNIT	10000
#define MANA_MAX	(10 * MANA_UNIT)
#define MANA_START	(5 * MANA_UNIT)
#define DRAW_FRAMES	18
#define DYING_FRAMES	24
#define WARP_FRAMES	60
#define FLY_HEIGHT	4000
#define FRONT_MIN	25000
#define FRONT_BORDER	50000
#define CEPTER_RANGE	20000		/* a cepter shoots at creatures this close to its base */
#define SHOT_SPEED	700
#define ROUTE_Z		18.0f

enum { SPELL_NORMAL = 0, SPELL_INSIDE = 1 };
enum { KIND_SINGLE, KIND_AREA, KIND_LASTING, KIND_HEAL };	/* 単体攻撃, 範囲攻撃, 持続攻撃, 回復 */
enum { MOTION_WALK = 0, MOTION_ATTACK = 1, MOTION_DAMAGE = 2, MOTION_WAIT = 3, MOTION_JOY = 4 };
enum { EV_INIT = 0, EV_DAMAGE = 1, EV_CAST = 2, EV_EXPLOSION = 3, EV_DEAD = 4, EV_BULLET = 5 };
enum { BIT_RAGE = 0x02, BIT_DAMAGED = 0x10 };

typedef struct {
	int type;			/* 0 creature, 1 spell */
	int cost;
	int hp, power;			/* creature HP and hit; spell strength */
	int speed;			/* 1/1000 units per frame */
	int range;			/* 1/1000 units */
	int interval;			/* frames between attacks */
	int ranged, fly, twin;
	int spell, kind;		/* SpellTarget and kind of a spell */
	int radius;			/* units */
	int frames;			/* a lasting spell's */
	char aim;			/* what a creature attacks: g ground, a ground and air, s air, b the base */
	int size;			/* 0 large, 1 small */
} Stats;

/* a unit's level-1 HP or power at a card level (0 = level 1): x1.1 a level, rounded half to even */
static int32_t level_value(int32_t v, int level)
{
	int64_t n = v, d = 1, q;

	for (; level > 0; level--) {
		n *= 11;
		d *= 10;
	}
	q = n / d;
	return (int32_t)(q + (2 * (n % d) > d || (2 * (n % d) == d && (q & 1))));
}

static void card_stats(int id, int level, Stats *s)
{
	if (id < 0 || id > CARD_MAX) id = 0;
	if (level < 0) level = 0;
	if (level > 9) level = 9;
	memset(s, 0, sizeof *s);
	if (id <= 30 || id == CEPTER_CARD) {
		s->type = 0;
		s->cost = 2 + (id * 7) % 5;				/* 2..6 */
		s->ranged = (id % 4 == 3);
		s->fly = (id % 7 == 5);
		s->twin = (id % 10 == 9);
		s->hp = 40 + 25 * s->cost + (id * 13) % 20;
		s->power = 6 + 4 * s->cost + (id * 7) % 5;
		if (s->twin) {
			s->hp = s->hp * 6 / 10;
			s->power = s->power * 6 / 10;
		}
		s->hp = level_value(s->hp, level);
		s->power = level_value(s->power, level);
		s->speed = (4 + id % 5) * 1000 / 60;			/* 4..8 units/s */
		s->range = s->ranged ? 16000 : 3000;
		s->interval = 50 + (id % 3) * 15;
		s->size = s->cost >= 5 ? 0 : 1;
		s->radius = 2;
		s->aim = id < CEPTER_CARD ? "gagggggagaggggaasggabgggaggaaga"[id] : 'a';
	} else {
		/* kind, reach (m = units), seconds and amount (a hit, or per second while it lasts), as the
		   card's row; per level a hit grows by 7, a per-second amount by 1 (the row's spec F, E) */
		static const struct { uint8_t kind, radius, seconds; int16_t amount; } rows[19] = {
			{ KIND_SINGLE, 5, 0, 30 }, { KIND_HEAL, 10, 8, 5 }, { KIND_LASTING, 6, 5, 15 },
			{ KIND_HEAL, 10, 10, 8 }, { KIND_AREA, 4, 0, 40 }, { KIND_LASTING, 6, 6, 10 },
			{ KIND_HEAL, 10, 8, 6 }, { KIND_SINGLE, 2, 0, 80 }, { KIND_AREA, 8, 0, 50 },
			{ KIND_SINGLE, 10, 0, 25 }, { KIND_LASTING, 6, 3, 25 }, { KIND_LASTING, 6, 6, 20 },
			{ KIND_HEAL, 10, 10, 12 }, { KIND_LASTING, 10, 5, 20 }, { KIND_AREA, 12, 0, 60 },
			{ KIND_LASTING, 8, 8, 15 }, { KIND_HEAL, 10, 10, 10 }, { KIND_AREA, 5, 0, 120 },
			{ KIND_AREA, 15, 0, 150 }
		};
		s->type = 1;
		s->cost = 2 + id % 4;					/* 2..5 */
		s->kind = rows[id - 31].kind;
		s->spell = s->kind <= KIND_AREA ? SPELL_NORMAL : SPELL_INSIDE;
		s->frames = rows[id - 31].seconds * 60;
		s->power = rows[id - 31].amount + level * (s->frames ? 1 : 7);
		s->radius = rows[id - 31].radius;
	}
}

/* cepter HP and hit by player level, as the master data's cepter table: 300 and 10, x1.1 a level */
static int32_t cepter_value(int32_t base, int level)
{
	int32_t v = base;
	int l;

	if (level > 99) level = 99;
	for (l = 2; l <= level; l++) v = v * 11 / 10;
	return v;
}

/* ======================================================================================
 * Simulation state (integers only)
 * ====================================================================================== */

typedef struct {
	int16_t card, level;		/* card < 0: empty slot */
	uint8_t route, fly, ranged, rage;
	char aim;
	int32_t hp, mhp, power;
	int32_t dist;			/* from the owner's base */
	int32_t y;			/* height */
	int32_t speed, range;
	int16_t interval, cooldown;
	int16_t motion, motionTime;
	int16_t warpTime, flash;
	int16_t dying, age;
	int16_t lockon;
	uint32_t serial;
} Unit;

typedef struct {
	int16_t card;			/* < 0: empty */
	uint8_t route, graphic, crit;
	int32_t dist, y;		/* from the owner's base */
	int32_t damage;
	int32_t vx, vy;			/* last step, along the lane from the owner's base */
	int8_t target;			/* unit slot of the other cepter, -1 = the cepter */
	uint32_t targetSerial;
} Shot;

typedef struct {
	int16_t card;			/* < 0: empty */
	uint8_t route, heal;
	int32_t dist, radius, power;
	int16_t left;
} Zone;

typedef struct { int16_t card, level; uint16_t serial; } HandCard;

typedef struct {
	int32_t level, hp, mhp, power;
	int32_t mana, drawtime;
	int32_t frontline[2];
	HandCard hand[HAND_MAX];
	int32_t handNum;
	DuelCard queue[BOOK_MAX + HAND_MAX];
	int32_t queueNum;
	int16_t motion, motionTime, cooldown, flash;
	Unit unit[UNIT_MAX];
	Shot shot[SHOT_MAX];
	Zone zone[ZONE_MAX];
} Side;

typedef struct {
	int32_t time;
	int8_t result;			/* -1 running, 0 left won, 1 right won, 2 drawn */
	uint8_t timeup;
	uint16_t handSerial;
	uint32_t rng, unitSerial;
	Side side[2];
} State;

typedef struct {
	int32_t cardNum;
	DuelCard card[BOOK_MAX];
} Book;

typedef struct {
	int32_t level[2], mhp[2];
	Book book[2];
	uint32_t seed;
	int32_t board;
	int32_t enemyAi;
	int32_t aiParam[2];
} Setup;

enum { INPUT_USE = 0, INPUT_SET_HAND = 1 };

typedef struct {
	int32_t time;
	uint8_t index, kind, handPos, route;
	int32_t position;		/* INPUT_SET_HAND: card id; route = card level */
	uint32_t seq;
} Input;

typedef struct Duel {
	struct Duel *next;
	int isSetup, started, replay;
	Setup su;
	State st, start;
	Input *log;
	int32_t logNum, logCap, logPos;
	uint32_t seq;
	int resim;
	uint32_t myIndex;
	int ai[2];
	int pendingAiParam[2];
	int32_t aiHand[2], aiRoute[2], aiPos[2];
	int32_t aiNext[2];
	uint32_t aiSerial[2];
	uint32_t aiRng;
	int32_t prepTime;
	int record;
	int32_t eventNum;
	Event event[EVENT_MAX];
} Duel;

static Duel *s_duels = NULL;		/* live duels, newest first */

static uint32_t next_rand(uint32_t *r)
{
	uint32_t x = *r;

	x ^= x << 13;
	x ^= x >> 17;
	x ^= x << 5;
	*r = x;
	return x;
}

static int32_t clamp32(int32_t v, int32_t lo, int32_t hi)
{
	return v < lo ? lo : (v > hi ? hi : v);
}

/* world x of a distance from a cepter's base */
static float world_x(int side, int32_t dist)
{
	return side == 0 ? (float)(dist - LANE / 2) / 1000.0f : (float)(LANE / 2 - dist) / 1000.0f;
}

static float route_z(int route)
{
	return route == 0 ? -ROUTE_Z : ROUTE_Z;
}

static void add_event(Duel *d, int id, float x, float y, float z, int32_t a0, int32_t a1)
{
	Event *e;

	if (!d->record || d->eventNum >= EVENT_MAX) return;
	e = &d->event[d->eventNum++];
	e->id = id;
	e->x = x;
	e->y = y;
	e->z = z;
	e->arg0 = a0;
	e->arg1 = a1;
}

/* ======================================================================================
 * Setup
 * ====================================================================================== */

static void default_book(uint32_t id, Book *b)
{
	int i;

	b->cardNum = BOOK_MAX;
	for (i = 0; i < BOOK_MAX; i++) {
		b->card[i].baseId = (int16_t)((id * 17 + (uint32_t)i * 6) % CARD_MAX);
		b->card[i].level = 0;
	}
}

static void read_book(const PlayerBook *pb, Book *b)
{
	int i, n = 0;

	memset(b, 0, sizeof *b);
	if (pb != NULL) {
		int num = clamp32(pb->cardNum, 0, BOOK_MAX);
		for (i = 0; i < num; i++) {
			int id = pb->card[i].baseId;
			if (id < 0 || id >= CARD_MAX) continue;
			b->card[n].baseId = (int16_t)id;
			b->card[n].level = (int16_t)clamp32(pb->card[i].level, 0, 9);
			n++;
		}
	}
	b->cardNum = n;
	if (n == 0) default_book(0, b);
}

static uint16_t new_serial(State *st)
{
	st->handSerial++;
	if (st->handSerial == 0) st->handSerial = 1;
	return st->handSerial;
}

/* the state at frame 0, from the setup alone */
static void build_start(Duel *d)
{
	State *st = &d->start;
	int i, k;

	memset(st, 0, sizeof *st);
	st->result = -1;
	st->rng = d->su.seed ? d->su.seed : 0x6D2B79F5u;
	for (i = 0; i < 2; i++) {
		Side *s = &st->side[i];
		const Book *b = &d->su.book[i];
		DuelCard deck[BOOK_MAX];
		int n = b->cardNum;

		s->level = clamp32(d->su.level[i], 1, 999);
		s->mhp = d->su.mhp[i] > 0 ? d->su.mhp[i] : cepter_value(300, s->level);
		s->hp = s->mhp;
		s->power = cepter_value(10, s->level);
		s->mana = MANA_START;
		s->frontline[0] = s->frontline[1] = FRONT_MIN;
		s->motion = MOTION_WAIT;
		for (k = 0; k < UNIT_MAX; k++) s->unit[k].card = -1;
		for (k = 0; k < SHOT_MAX; k++) s->shot[k].card = -1;
		for (k = 0; k < ZONE_MAX; k++) s->zone[k].card = -1;
		/* shuffle the book with the seed */
		memcpy(deck, b->card, sizeof deck);
		for (k = n - 1; k > 0; k--) {
			int j = (int)(next_rand(&st->rng) % (uint32_t)(k + 1));
			DuelCard t = deck[k];
			deck[k] = deck[j];
			deck[j] = t;
		}
		for (k = 0; k < n; k++) {
			if (s->handNum < HAND_MAX) {
				HandCard *h = &s->hand[s->handNum++];
				h->card = deck[k].baseId;
				h->level = deck[k].level;
				h->serial = new_serial(st);
			} else {
				s->queue[s->queueNum++] = deck[k];
			}
		}
	}
}

static void reset_play(Duel *d)
{
	int i;

	d->st = d->start;
	d->logNum = 0;
	d->logPos = 0;
	d->seq = 0;
	d->resim = 0;
	d->started = 0;
	d->myIndex = 0;
	d->eventNum = 0;
	d->prepTime = 0;
	for (i = 0; i < 2; i++) {
		d->aiHand[i] = d->aiRoute[i] = d->aiPos[i] = -1;
		d->aiNext[i] = 0;
		d->aiSerial[i] = 0;
	}
	d->aiRng = (d->su.seed ^ 0xA5A5A5A5u) | 1u;
}

/* ======================================================================================
 * One frame of the duel
 * ====================================================================================== */

static int free_unit(Side *s)
{
	int k;

	for (k = 0; k < UNIT_MAX; k++) {
		if (s->unit[k].card < 0) return k;
	}
	return -1;
}

static void spawn_unit(State *st, Side *s, int slot, int card, int level, int route, int32_t dist)
{
	Unit *u = &s->unit[slot];
	Stats cs;

	card_stats(card, level, &cs);
	memset(u, 0, sizeof *u);
	u->card = (int16_t)card;
	u->level = (int16_t)level;
	u->route = (uint8_t)route;
	u->fly = (uint8_t)cs.fly;
	u->ranged = (uint8_t)cs.ranged;
	u->aim = cs.aim;
	u->hp = u->mhp = cs.hp;
	u->power = cs.power;
	u->dist = dist;
	u->speed = cs.speed;
	u->range = cs.range;
	u->interval = (int16_t)cs.interval;
	u->cooldown = 20;
	u->motion = MOTION_WALK;
	u->warpTime = cs.fly ? WARP_FRAMES : 0;
	u->lockon = -1;
	u->serial = ++st->unitSerial;
}

static void hit_cepter(Duel *d, int side, int32_t dmg, int crit)
{
	Side *s = &d->st.side[side];

	s->hp -= dmg;
	if (s->hp < 0) s->hp = 0;
	s->motion = MOTION_DAMAGE;
	s->motionTime = 0;
	s->flash = 10;
	add_event(d, EV_DAMAGE, world_x(side, 0), 6.0f, 0.0f, (dmg << 1) | crit, 0);
}

static void hit_unit(Duel *d, int side, int slot, int32_t dmg, int crit)
{
	Unit *u = &d->st.side[side].unit[slot];

	if (u->card < 0 || u->dying) return;
	u->hp -= dmg;
	u->flash = 10;
	add_event(d, EV_DAMAGE, world_x(side, u->dist), (float)u->y / 1000.0f, route_z(u->route), (dmg << 1) | crit, 0);
	if (u->hp <= 0) {
		u->hp = 0;
		u->dying = DYING_FRAMES;
		u->motion = MOTION_DAMAGE;
		u->motionTime = 0;
		add_event(d, EV_DEAD, world_x(side, u->dist), (float)u->y / 1000.0f, route_z(u->route), u->fly ? 2 : 0, 0);
	}
}

/* a hit with a 1-in-8 critical (x1.5) */
static int32_t roll_damage(State *st, int32_t power, int *crit)
{
	*crit = (next_rand(&st->rng) & 7) == 0;
	return *crit ? power * 3 / 2 : power;
}

static void fire_shot(Duel *d, int side, int card, int route, int32_t dist, int32_t y, int32_t dmg, int crit,
		      int target, uint32_t serial)
{
	Side *s = &d->st.side[side];
	int k;

	for (k = 0; k < SHOT_MAX; k++) {
		if (s->shot[k].card < 0) {
			Shot *b = &s->shot[k];
			memset(b, 0, sizeof *b);
			b->card = (int16_t)card;
			b->route = (uint8_t)route;
			b->graphic = (uint8_t)(1 + (card & 1));
			b->dist = dist;
			b->y = y;
			b->damage = dmg;
			b->crit = (uint8_t)crit;
			b->target = (int8_t)target;
			b->targetSerial = serial;
			b->vx = SHOT_SPEED;
			add_event(d, EV_BULLET, world_x(side, dist), (float)y / 1000.0f, route_z(route), 1, 0);
			return;
		}
	}
	/* no room for a bullet: the hit lands at once */
	if (target < 0) {
		hit_cepter(d, side ^ 1, dmg, crit);
	} else {
		hit_unit(d, side ^ 1, target, dmg, crit);
	}
}

/* the nearest live creature of the other side in a lane, ahead of dist, of those that aim takes on
   (g ground, s flying, a both, b none); returns the gap */
static int nearest_enemy(Side *e, int route, int32_t dist, char aim, int32_t *gap)
{
	int k, best = -1;
	int32_t bestGap = 0;

	for (k = 0; k < UNIT_MAX; k++) {
		Unit *v = &e->unit[k];
		int32_t g;
		if (v->card < 0 || v->dying || v->route != route || aim == 'b' || aim == (v->fly ? 'g' : 's')) continue;
		g = (LANE - v->dist) - dist;
		if (g < -2000) continue;
		if (best < 0 || g < bestGap) {
			best = k;
			bestGap = g;
		}
	}
	*gap = bestGap;
	return best;
}

static void play_card(Duel *d, int side, const Input *in)
{
	State *st = &d->st;
	Side *s = &st->side[side];
	Side *e = &st->side[side ^ 1];
	HandCard c;
	Stats cs;
	int route = in->route, k;
	int32_t pos;

	if (in->handPos >= s->handNum || route > 1) return;
	c = s->hand[in->handPos];
	card_stats(c.card, c.level, &cs);
	if (s->mana < cs.cost * MANA_UNIT) return;
	pos = in->position;
	if (cs.type == 0) {
		int slot = free_unit(s), slot2 = -1;
		int32_t dist = clamp32(pos, 0, s->frontline[route] / 1000) * 1000;
		if (slot < 0) return;
		if (cs.twin) {
			s->unit[slot].card = 0;		/* hold the first slot while looking for a second */
			slot2 = free_unit(s);
			s->unit[slot].card = -1;
			if (slot2 < 0) return;
		}
		spawn_unit(st, s, slot, c.card, c.level, route, dist);
		if (slot2 >= 0) {
			spawn_unit(st, s, slot2, c.card, c.level, route ^ 1, clamp32(dist, 0, s->frontline[route ^ 1]));
		}
	} else {
		int32_t at = clamp32(pos, 0, 100) * 1000;
		float x = world_x(side, at), z = route_z(route);
		int32_t r = cs.radius * 1000;

		if (cs.spell == SPELL_NORMAL) {
			int best = -1;
			int32_t bestGap = 0;
			add_event(d, EV_CAST, x, 0.0f, z, c.card | ((int32_t)c.serial << 16), side);
			add_event(d, EV_EXPLOSION, x, 0.0f, z, cs.radius, c.card);
			for (k = 0; k < UNIT_MAX; k++) {
				Unit *v = &e->unit[k];
				int32_t dd = abs((LANE - v->dist) - at);
				if (v->card >= 0 && !v->dying && v->route == route && dd <= r) {
					if (cs.kind == KIND_AREA) {
						hit_unit(d, side ^ 1, k, cs.power, 0);
					} else if (best < 0 || dd < bestGap) {
						best = k;
						bestGap = dd;
					}
				}
			}
			if (best >= 0) hit_unit(d, side ^ 1, best, cs.power, 0);
		} else {
			k = 0;
			while (k < ZONE_MAX && s->zone[k].card >= 0) k++;
			if (k == ZONE_MAX) {
				return;			/* no room for another zone: the card is not used */
			}
			add_event(d, EV_CAST, x, 0.0f, z, c.card | ((int32_t)c.serial << 16), side);
			s->zone[k].card = c.card;
			s->zone[k].route = (uint8_t)route;
			s->zone[k].dist = at;
			s->zone[k].radius = r;
			s->zone[k].power = cs.power;
			s->zone[k].left = (int16_t)cs.frames;
			s->zone[k].heal = cs.kind == KIND_HEAL;
		}
	}
	/* paid: the card goes to the back of the book */
	s->mana -= cs.cost * MANA_UNIT;
	for (k = in->handPos; k + 1 < s->handNum; k++) s->hand[k] = s->hand[k + 1];
	s->handNum--;
	memset(&s->hand[s->handNum], 0, sizeof s->hand[0]);
	s->queue[s->queueNum].baseId = c.card;
	s->queue[s->queueNum].level = c.level;
	s->queueNum++;
}

static void apply_input(Duel *d, const Input *in)
{
	State *st = &d->st;
	Side *s;

	if (in->index > 1 || st->result >= 0) return;
	s = &st->side[in->index];
	if (in->kind == INPUT_SET_HAND) {
		if (in->handPos < s->handNum && in->position >= 0 && in->position < CARD_MAX) {
			s->hand[in->handPos].card = (int16_t)in->position;
			s->hand[in->handPos].level = (int16_t)clamp32(in->route, 0, 9);
			s->hand[in->handPos].serial = new_serial(st);
		}
		return;
	}
	play_card(d, in->index, in);
}

static void step_unit(Duel *d, int side, int slot)
{
	State *st = &d->st;
	Unit *u = &st->side[side].unit[slot];
	Side *e = &st->side[side ^ 1];
	int32_t gap;
	int target;

	if (u->card < 0) return;
	u->motionTime++;
	u->age++;
	if (u->flash > 0) u->flash--;
	if (u->dying) {
		if (u->fly) {
			u->y -= 300;		/* a flyer falls */
		}
		if (--u->dying == 0) u->card = -1;
		return;
	}
	if (u->warpTime > 0) {		/* a flyer rises first */
		u->warpTime--;
		u->y = FLY_HEIGHT * (WARP_FRAMES - u->warpTime) / WARP_FRAMES;
		return;
	}
	if (u->cooldown > 0) u->cooldown--;
	u->rage = u->hp * 3 < u->mhp;

	/* target: a creature in reach, else the other cepter when at its base, else walk on */
	target = nearest_enemy(e, u->route, u->dist, u->aim, &gap);
	if (target < 0 || gap > u->range) {
		if (u->dist < LANE - BASE_REACH - u->range) {
			/* walk, but stop where the first enemy ahead comes into reach */
			int32_t step = u->speed;
			if (target >= 0 && gap - step < u->range) step = gap - u->range;
			u->dist = clamp32(u->dist + step, 0, LANE - BASE_REACH);
			if (u->motion != MOTION_WALK && (u->motion != MOTION_ATTACK || u->motionTime >= 30)) {
				u->motion = MOTION_WALK;
				u->motionTime = 0;
			}
			u->lockon = -1;
			return;
		}
		target = -1;
	}
	u->lockon = 1;
	if (u->cooldown == 0) {
		int crit;
		int32_t power = u->rage ? u->power * 3 / 2 : u->power;
		int32_t dmg = roll_damage(st, power, &crit);

		u->cooldown = u->interval;
		u->motion = MOTION_ATTACK;
		u->motionTime = 0;
		if (u->ranged) {
			fire_shot(d, side, u->card, u->route, u->dist, u->y + 1000, dmg, crit, target,
				  target >= 0 ? e->unit[target].serial : 0);
		} else if (target < 0) {
			hit_cepter(d, side ^ 1, dmg, crit);
		} else {
			hit_unit(d, side ^ 1, target, dmg, crit);
		}
	} else if (u->motion == MOTION_ATTACK && u->motionTime >= 30) {
		u->motion = MOTION_WAIT;
		u->motionTime = 0;
	} else if (u->motion == MOTION_WALK) {
		u->motion = MOTION_WAIT;
		u->motionTime = 0;
	}
}

static void step_shot(Duel *d, int side, int slot)
{
	Side *s = &d->st.side[side];
	Side *e = &d->st.side[side ^ 1];
	Shot *b = &s->shot[slot];
	int32_t to, toY, left;

	if (b->card < 0) return;
	if (b->target >= 0) {
		Unit *v = &e->unit[(int)b->target];
		if (v->card < 0 || v->dying || v->serial != b->targetSerial) {
			b->card = -1;		/* the target is gone */
			return;
		}
		to = LANE - v->dist;
		toY = v->y + 1000;
	} else {
		to = LANE;
		toY = 6000;
	}
	left = to - b->dist;
	if (left <= SHOT_SPEED) {
		if (b->target >= 0) {
			hit_unit(d, side ^ 1, b->target, b->damage, b->crit);
		} else {
			hit_cepter(d, side ^ 1, b->damage, b->crit);
		}
		b->card = -1;
		return;
	}
	b->vx = SHOT_SPEED;
	b->vy = (toY - b->y) * SHOT_SPEED / left;
	b->dist += b->vx;
	b->y += b->vy;
}

static void step_zone(Duel *d, int side, int slot)
{
	Zone *z = &d->st.side[side].zone[slot];
	Side *t = &d->st.side[side ^ !z->heal];		/* the enemy, or the own side for a heal */
	int k;

	if (z->card < 0) return;
	if (z->left % 60 == 0) {
		for (k = 0; k < UNIT_MAX; k++) {
			Unit *v = &t->unit[k];
			int32_t dd = (z->heal ? v->dist : LANE - v->dist) - z->dist;
			if (v->card < 0 || v->dying || v->route != z->route || dd > z->radius || dd < -z->radius) continue;
			if (z->heal) {
				v->hp = v->hp + z->power < v->mhp ? v->hp + z->power : v->mhp;
			} else {
				hit_unit(d, side ^ 1, k, z->power, 0);
			}
		}
	}
	if (--z->left <= 0) z->card = -1;
}

static void step_cepter(Duel *d, int side)
{
	State *st = &d->st;
	Side *s = &st->side[side];
	Side *e = &st->side[side ^ 1];
	int k, r, best = -1;
	int32_t bestDist = CEPTER_RANGE + 1;

	s->motionTime++;
	if (s->flash > 0) s->flash--;
	if (s->motion != MOTION_WAIT && s->motionTime >= 20) {
		s->motion = MOTION_WAIT;
		s->motionTime = 0;
	}
	/* mana: faster while own creatures hold the border */
	if (s->mana < MANA_MAX) {
		int border = (s->frontline[0] == FRONT_BORDER) + (s->frontline[1] == FRONT_BORDER);
		static const int32_t gain[3] = { 84, 118, 134 };
		s->mana += gain[border];
		if (s->mana > MANA_MAX) s->mana = MANA_MAX;
	}
	/* the next card slides into the hand */
	if (s->handNum < HAND_MAX && s->queueNum > 0) {
		if (++s->drawtime >= DRAW_FRAMES) {
			HandCard *h = &s->hand[s->handNum++];
			h->card = s->queue[0].baseId;
			h->level = s->queue[0].level;
			h->serial = new_serial(st);
			for (k = 0; k + 1 < s->queueNum; k++) s->queue[k] = s->queue[k + 1];
			s->queueNum--;
			s->drawtime = 0;
		}
	} else {
		s->drawtime = 0;
	}
	/* the cepter shoots at the nearest creature close to its base */
	if (s->cooldown > 0) s->cooldown--;
	if (s->cooldown == 0) {
		for (k = 0; k < UNIT_MAX; k++) {
			Unit *v = &e->unit[k];
			if (v->card >= 0 && !v->dying && LANE - v->dist < bestDist) {
				best = k;
				bestDist = LANE - v->dist;
			}
		}
		if (best >= 0) {
			s->cooldown = 60;
			s->motion = MOTION_ATTACK;
			s->motionTime = 0;
			fire_shot(d, side, CEPTER_CARD, e->unit[best].route, 0, 5000, s->power, 0, best, e->unit[best].serial);
		}
	}
	/* frontline: the farthest own creature of the lane, FRONT_MIN..FRONT_BORDER, held back by enemies */
	for (r = 0; r < 2; r++) {
		int32_t front = FRONT_MIN;
		for (k = 0; k < UNIT_MAX; k++) {
			Unit *u = &s->unit[k];
			if (u->card >= 0 && !u->dying && u->route == r && u->dist > front) front = u->dist;
		}
		if (front > FRONT_BORDER) front = FRONT_BORDER;
		for (k = 0; k < UNIT_MAX; k++) {
			Unit *v = &e->unit[k];
			if (v->card >= 0 && !v->dying && v->route == r && LANE - v->dist < front) front = LANE - v->dist;
		}
		s->frontline[r] = clamp32(front, 10000, FRONT_BORDER);
	}
}

static void tick(Duel *d)
{
	State *st = &d->st;
	int i, k;

	while (d->logPos < d->logNum && d->log[d->logPos].time < st->time) d->logPos++;
	while (d->logPos < d->logNum && d->log[d->logPos].time == st->time) apply_input(d, &d->log[d->logPos++]);
	for (i = 0; i < 2; i++) {
		for (k = 0; k < UNIT_MAX; k++) step_unit(d, i, k);
	}
	for (i = 0; i < 2; i++) {
		for (k = 0; k < SHOT_MAX; k++) step_shot(d, i, k);
		for (k = 0; k < ZONE_MAX; k++) step_zone(d, i, k);
	}
	for (i = 0; i < 2; i++) step_cepter(d, i);
	st->time++;

	if (st->side[0].hp <= 0 || st->side[1].hp <= 0) {
		if (st->side[0].hp <= 0 && st->side[1].hp <= 0) {
			st->result = 2;
		} else {
			st->result = st->side[0].hp <= 0 ? 1 : 0;
		}
	} else if (st->time >= GAME_FRAMES) {
		st->timeup = 1;
		if (st->side[0].hp == st->side[1].hp) {
			st->result = 2;
		} else {
			st->result = st->side[0].hp > st->side[1].hp ? 0 : 1;
		}
	}
}

/* a late input came in: run the duel again from frame 0 up to where it was */
static void sync(Duel *d)
{
	int32_t target;
	int record;

	if (!d->resim) return;
	d->resim = 0;
	target = d->st.time;
	record = d->record;
	d->record = 0;
	d->st = d->start;
	d->logPos = 0;
	while (d->st.time < target && d->st.result < 0) tick(d);
	d->record = record;
}

/* ======================================================================================
 * AI: picks a card from the hand, waits until it can pay, then decides lane and position
 * ====================================================================================== */

static void ai_think(Duel *d, int i)
{
	State *st = &d->st;
	Side *s = &st->side[i];
	Side *e = &st->side[i ^ 1];
	Stats cs;
	int hp = -1, k, route, threat[2];
	int32_t near[2], pos;

	if (!d->ai[i] || d->replay || !d->started || st->result >= 0 || st->time < d->aiNext[i]) return;
	d->aiNext[i] = st->time + 15 + (5 - clamp32(d->su.aiParam[i], 1, 5)) * 60;	/* AI 1 (weakest) .. 5 */
	for (k = 0; k < s->handNum; k++) {
		if (s->hand[k].serial == d->aiSerial[i]) hp = k;
	}
	if (hp < 0) {
		if (s->handNum == 0) return;
		hp = (int)(next_rand(&d->aiRng) % (uint32_t)s->handNum);
		d->aiSerial[i] = s->hand[hp].serial;
	}
	card_stats(s->hand[hp].card, s->hand[hp].level, &cs);
	if (s->mana < cs.cost * MANA_UNIT) {
		return;			/* wait for the mana */
	}
	/* the most advanced enemy creature of each lane, as a distance from the own base */
	for (route = 0; route < 2; route++) {
		near[route] = LANE;
		threat[route] = 0;
		for (k = 0; k < UNIT_MAX; k++) {
			Unit *v = &e->unit[k];
			if (v->card >= 0 && !v->dying && v->route == route) {
				threat[route]++;
				if (LANE - v->dist < near[route]) near[route] = LANE - v->dist;
			}
		}
	}
	if (threat[0] + threat[1] > 0) {
		route = near[0] <= near[1] ? 0 : 1;
	} else {
		route = (int)(next_rand(&d->aiRng) & 1);
	}
	if (cs.type == 0) {
		pos = s->frontline[route] / 1000;
		if (threat[route] && near[route] / 1000 - 8 < pos) pos = near[route] / 1000 - 8;
		if (pos < 0) pos = 0;
	} else if (cs.kind == KIND_HEAL) {
		pos = -1;			/* onto a hurt own creature */
		for (k = 0; k < UNIT_MAX; k++) {
			if (s->unit[k].card >= 0 && !s->unit[k].dying && s->unit[k].hp < s->unit[k].mhp) {
				route = s->unit[k].route;
				pos = s->unit[k].dist / 1000;
			}
		}
		if (pos < 0) {
			d->aiSerial[i] = 0;	/* no need to heal yet */
			return;
		}
	} else {
		if (threat[0] + threat[1] == 0) {
			d->aiSerial[i] = 0;	/* nothing to hit: pick another card next time */
			return;
		}
		pos = near[route] / 1000;
	}
	d->aiHand[i] = hp;
	d->aiRoute[i] = route;
	d->aiPos[i] = pos;
	d->aiSerial[i] = 0;
}

static void ai_all(Duel *d)
{
	int i;

	for (i = 0; i < 2; i++) {
		d->aiHand[i] = d->aiRoute[i] = d->aiPos[i] = -1;
		ai_think(d, i);
	}
}

/* ======================================================================================
 * Entry points: library, cards, duel life
 * ====================================================================================== */

BOOL32 LibInitialize(const char *path)
{
	(void)path;
	return 1;
}

BOOL32 LibFinalize(void)
{
	while (s_duels != NULL) {
		Duel *d = s_duels;
		s_duels = d->next;
		free(d->log);
		free(d);
	}
	return 1;
}

BOOL32 GetCardData(CardDataCore *list, int32_t n)
{
	int id;

	if (list == NULL || n <= 0) return 0;
	for (id = 0; id < n && id <= CARD_MAX; id++) {
		CardDataCore *c = &list[id];
		Stats cs;
		int k, v = id + 1;

		card_stats(id, 0, &cs);
		memset(c, 0, sizeof *c);
		/* "c_0001" .. "c_0051" */
		memcpy(c->name, "c_0000", 6);
		for (k = 5; k >= 2 && v > 0; k--, v /= 10) c->name[k] = (char)('0' + v % 10);
		c->cost = cs.cost;
		c->type = (uint8_t)cs.type;
		c->useRadius = cs.radius;
		c->useDistMin = 0;
		if (cs.type == 0) {
			c->unitSize = (int16_t)cs.size;
			c->unitLength = cs.size == 0 ? 7.0f : 5.0f;
			c->unitHeight = cs.size == 0 ? 7.0f : 5.0f;
			c->useDistMax = 0;
			c->unitBarPosY = (int16_t)(cs.size == 0 ? 9 : 7);
			c->twin = (uint8_t)cs.twin;
			c->defeatCry = (int8_t)(id % 3);
			c->searchRadius = (float)cs.range / 1000.0f;
			c->searchMinWalk = 0.0f;
			c->searchMinFly = cs.fly ? (float)FLY_HEIGHT / 1000.0f : 0.0f;
			c->spellTarget = 0;
		} else {
			c->unitSize = 1;
			c->useDistMax = 100;
			c->spellTarget = (uint8_t)cs.spell;
			c->defeatCry = -1;
		}
	}
	for (; id < n; id++) memset(&list[id], 0, sizeof list[id]);
	return 1;
}

BOOL32 GetBookData(uint32_t id, PlayerBook *book)
{
	Book b;
	int i;

	if (book == NULL) return 0;
	default_book(id, &b);
	memset(book, 0, sizeof *book);
	book->cardNum = b.cardNum;
	for (i = 0; i < BOOK_MAX; i++) book->card[i] = b.card[i];
	return 1;
}

static Duel *find_duel(void *p)
{
	Duel *d;

	for (d = s_duels; d != NULL; d = d->next) {
		if ((void *)d == p) return d;
	}
	return NULL;
}

void *NewDuel(void)
{
	Duel *d = (Duel *)calloc(1, sizeof *d);

	if (d == NULL) return NULL;
	/* a blank duel until SetupDuel: default books, level 1 */
	d->su.level[0] = d->su.level[1] = 1;
	read_book(NULL, &d->su.book[0]);
	read_book(NULL, &d->su.book[1]);
	build_start(d);
	reset_play(d);
	d->next = s_duels;
	s_duels = d;
	return d;
}

void *GetCurrentDuel(void)
{
	return s_duels;
}

void DeleteDuel(void *p)
{
	Duel **pp;

	for (pp = &s_duels; *pp != NULL; pp = &(*pp)->next) {
		if ((void *)*pp == p) {
			Duel *d = *pp;
			*pp = d->next;
			free(d->log);
			free(d);
			return;
		}
	}
}

void PrepareSetupAiParam(void *p, int32_t index, int32_t aiParamId)
{
	Duel *d = find_duel(p);

	if (d != NULL && index >= 0 && index < 2) d->pendingAiParam[index] = aiParamId;
}

void SetupDuel(void *p, int32_t levelA, PlayerBook *bookA, int32_t mhpA,
	       int32_t levelB, PlayerBook *bookB, int32_t mhpB,
	       uint32_t seed, int32_t boardGraphic, BOOL32 enemyAi)
{
	Duel *d = find_duel(p);

	if (d == NULL) return;
	memset(&d->su, 0, sizeof d->su);
	d->su.level[0] = levelA;
	d->su.level[1] = levelB;
	d->su.mhp[0] = mhpA;
	d->su.mhp[1] = mhpB;
	read_book(bookA, &d->su.book[0]);
	read_book(bookB, &d->su.book[1]);
	d->su.seed = seed;
	d->su.board = boardGraphic;
	d->su.enemyAi = enemyAi ? 1 : 0;
	d->su.aiParam[0] = d->pendingAiParam[0];
	d->su.aiParam[1] = d->pendingAiParam[1];
	d->isSetup = 1;
	d->replay = 0;
	d->ai[0] = 0;
	d->ai[1] = d->su.enemyAi;
	build_start(d);
	reset_play(d);
}

void PrepareDuel(void *p, int32_t time)
{
	Duel *d = find_duel(p);

	if (d != NULL) {
		d->eventNum = 0;
		d->prepTime = time < 0 ? 0 : time;
	}
}

void StartDuel(void *p)
{
	Duel *d = find_duel(p);

	if (d == NULL || d->started) return;
	d->started = 1;
	d->eventNum = 0;
	ai_all(d);
}

int32_t ProceedDuel(void *p, int32_t time)
{
	Duel *d = find_duel(p);
	int32_t from;

	if (d == NULL) return 0;
	sync(d);
	if (!d->started) return d->st.time;
	d->eventNum = 0;
	from = d->st.time;
	d->record = 1;
	while (d->st.time < time && d->st.result < 0) tick(d);
	d->record = 0;
	if (d->st.time != from) ai_all(d);
	return d->st.time;
}

/* queue an input in the log, sorted by (time, cepter, arrival) so that both peers agree */
static BOOL32 add_input(Duel *d, const Input *in)
{
	int32_t k;

	if (d->st.result >= 0 && in->time >= d->st.time) {
		return 0;		/* after the end */
	}
	if (d->logNum == d->logCap) {
		int32_t cap = d->logCap ? d->logCap * 2 : 256;
		Input *n;
		if (cap > 1 << 20) return 0;
		n = (Input *)realloc(d->log, (size_t)cap * sizeof *n);
		if (n == NULL) return 0;
		d->log = n;
		d->logCap = cap;
	}
	k = d->logNum;
	while (k > 0 && (d->log[k - 1].time > in->time ||
			 (d->log[k - 1].time == in->time && d->log[k - 1].index > in->index))) {
		d->log[k] = d->log[k - 1];
		k--;
	}
	d->log[k] = *in;
	d->log[k].seq = d->seq++;
	d->logNum++;
	if (k < d->logPos) d->logPos++;
	if (in->time < d->st.time) {
		d->resim = 1;		/* that frame has been simulated already */
	}
	return 1;
}

BOOL32 UseCard(void *p, int32_t index, int32_t time, int32_t handPos, int32_t route, int32_t position)
{
	Duel *d = find_duel(p);
	Input in;

	if (d == NULL || !d->isSetup || d->replay || index < 0 || index > 1 || time < 0 ||
	    handPos < 0 || handPos >= HAND_MAX || route < 0 || route > 1) {
		return 0;
	}
	/* the AI decision of that cepter has been taken */
	d->aiHand[index] = d->aiRoute[index] = d->aiPos[index] = -1;
	memset(&in, 0, sizeof in);
	in.time = time;
	in.index = (uint8_t)index;
	in.kind = INPUT_USE;
	in.handPos = (uint8_t)handPos;
	in.route = (uint8_t)route;
	in.position = position;
	return add_input(d, &in);
}

BOOL32 IsUsableCard(void *p, int32_t index, int32_t handPos, int32_t route)
{
	Duel *d = find_duel(p);
	Side *s;
	Stats cs;

	if (d == NULL || !d->isSetup || d->replay || index < 0 || index > 1 ||
	    route < 0 || route > 1 || handPos < 0) {
		return 0;
	}
	sync(d);
	s = &d->st.side[index];
	if (d->st.result >= 0 || handPos >= s->handNum) return 0;
	card_stats(s->hand[handPos].card, s->hand[handPos].level, &cs);
	return s->mana >= cs.cost * MANA_UNIT;
}

void SetCepterAi(void *p, int32_t index, BOOL32 ai)
{
	Duel *d = find_duel(p);

	if (d != NULL && index >= 0 && index < 2 && !d->replay) {
		d->ai[index] = ai ? 1 : 0;
		if (!ai) d->aiHand[index] = d->aiRoute[index] = d->aiPos[index] = -1;
	}
}

/* debug: my cepter's hand card is replaced (kept in the input log, so replays hold it too) */
void SetMyCepterHandCard(void *p, int32_t handPos, int32_t cardId, int32_t cardLevel)
{
	Duel *d = find_duel(p);
	Input in;

	if (d == NULL || !d->isSetup || d->replay || handPos < 0 || handPos >= HAND_MAX ||
	    cardId < 0 || cardId >= CARD_MAX) {
		return;
	}
	memset(&in, 0, sizeof in);
	in.time = d->st.time;
	in.index = (uint8_t)d->myIndex;
	in.kind = INPUT_SET_HAND;
	in.handPos = (uint8_t)handPos;
	in.route = (uint8_t)clamp32(cardLevel, 0, 9);
	in.position = cardId;
	add_input(d, &in);
}

int32_t SwitchMyCepter(void *p)
{
	Duel *d = find_duel(p);

	if (d == NULL) return -1;
	d->myIndex ^= 1;
	return (int32_t)d->myIndex;
}

/* ======================================================================================
 * The World copy
 * ====================================================================================== */

static void empty_creature(Creature *c)
{
	memset(c, 0, sizeof *c);
	c->cardId = -1;
	c->route = -1;
	c->lockon = -1;
	c->warpType = 3;
}

static void fill_cepter(Duel *d, int i, Cepter *c)
{
	Side *s = &d->st.side[i];
	int k;

	c->mana = (float)s->mana / (float)MANA_UNIT;
	c->drawtime = s->handNum < HAND_MAX ? s->drawtime : 0;
	for (k = 0; k < 2; k++) c->summonFrontline[k] = (float)s->frontline[k] / 1000.0f;
	for (k = 0; k < HAND_MAX; k++) {
		if (k < s->handNum) {
			c->hand[k].baseId = s->hand[k].card;
			c->hand[k].level = s->hand[k].level;
			c->hand[k].serial = s->hand[k].serial;
		} else {
			c->hand[k].baseId = -1;
		}
	}
	c->handNum = (uint32_t)s->handNum;
	if (s->queueNum > 0) {
		c->nextHand = s->queue[0];
	} else if (s->handNum > 0) {
		c->nextHand.baseId = s->hand[0].card;
		c->nextHand.level = s->hand[0].level;
	}

	/* the cepter itself */
	c->self.cardId = CEPTER_CARD;
	c->self.route = -1;
	c->self.displayState = 2;
	c->self.x = i == 0 ? -55.0f : 55.0f;
	c->self.hp = (float)s->hp;
	c->self.mhp = (float)s->mhp;
	c->self.lockon = -1;
	c->self.warpType = 3;
	c->self.effectBit = s->flash ? BIT_DAMAGED : 0;
	c->self.motionId = (int8_t)s->motion;
	c->self.motionTime = (int16_t)(d->started ? s->motionTime : d->prepTime);

	for (k = 0; k < UNIT_MAX; k++) {
		Unit *u = &s->unit[k];
		Creature *o = &c->creature[k];
		if (u->card < 0) {
			empty_creature(o);
			continue;
		}
		c->creatureNum[u->route] += u->dying ? 0 : 1;
		o->cardId = u->card;
		o->cardLevel = u->level;
		o->route = u->route;
		o->displayState = u->age < 10 ? 1 : 2;
		o->x = world_x(i, u->dist);
		o->y = (float)u->y / 1000.0f;
		o->z = route_z(u->route);
		o->hp = (float)u->hp;
		o->mhp = (float)u->mhp;
		o->lockon = (int8_t)u->lockon;
		o->warpType = (int8_t)(u->fly ? (u->warpTime > 0 ? 0 : 1) : 3);
		o->warpTime = u->warpTime;
		o->effectBit = (uint8_t)((u->flash ? BIT_DAMAGED : 0) | (u->rage ? BIT_RAGE : 0));
		o->motionId = (int8_t)u->motion;
		o->motionTime = u->motionTime;
	}
	for (k = 0; k < SHOT_MAX; k++) {
		Shot *b = &s->shot[k];
		Bullet *o = &c->bullet[k];
		if (b->card < 0) {
			o->cardId = -1;
			o->route = -1;
			continue;
		}
		o->cardId = b->card;
		o->graphic = b->graphic;
		o->route = b->route;
		o->displayState = 2;
		o->x = world_x(i, b->dist);
		o->y = (float)b->y / 1000.0f;
		o->z = route_z(b->route);
		o->vx = (i == 0 ? 1.0f : -1.0f) * (float)b->vx / 1000.0f * 60.0f;
		o->vy = (float)b->vy / 1000.0f * 60.0f;
	}
	for (k = 0; k < ZONE_MAX; k++) {
		Zone *z = &s->zone[k];
		Enchant *o = &c->enchant[k];
		if (z->card < 0) {
			o->cardId = -1;
			o->route = -1;
			continue;
		}
		o->cardId = z->card;
		o->route = z->route;
		o->displayState = 2;
		o->x = world_x(i, z->dist);
		o->range = (float)z->radius / 1000.0f;
	}
	c->aiHandPos = d->aiHand[i];
	c->aiRoute = d->aiRoute[i];
	c->aiPosition = d->aiPos[i];
}

void GetWorld(void *p, World *w)
{
	Duel *d = find_duel(p);
	Side *me;
	int i;

	if (w == NULL) return;
	memset(w, 0, sizeof *w);
	if (d == NULL) {
		w->gameResult = -1;
		return;
	}
	sync(d);
	w->time = d->st.time;
	w->gameResult = d->st.result;
	w->timeup = d->st.timeup;
	w->myCepterIndex = d->myIndex;
	for (i = 0; i < 2; i++) fill_cepter(d, i, &w->cepter[i]);
	me = &d->st.side[d->myIndex];
	for (i = 0; i < HAND_MAX; i++) {
		if (i >= me->handNum) {
			w->menuItemState[i] = 2;
		} else {
			Stats cs;
			card_stats(me->hand[i].card, me->hand[i].level, &cs);
			w->menuItemState[i] = me->mana >= cs.cost * MANA_UNIT ? 0 : 1;
		}
	}
	w->eventNum = d->eventNum;
	memcpy(w->event, d->event, sizeof d->event);
}

/* ======================================================================================
 * Replay bytes: "PVR1", the setup, then the input log (little-endian)
 * ====================================================================================== */

#define REPLAY_HEAD	(4 + 4 * 10 + 2 * (4 + BOOK_MAX * 4) + 4)
#define REPLAY_INPUT	12

static uint8_t *put32(uint8_t *p, uint32_t v)
{
	p[0] = (uint8_t)v;
	p[1] = (uint8_t)(v >> 8);
	p[2] = (uint8_t)(v >> 16);
	p[3] = (uint8_t)(v >> 24);
	return p + 4;
}

static const uint8_t *get32(const uint8_t *p, uint32_t *v)
{
	*v = (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
	return p + 4;
}

int32_t GetReplayData(void *p, uint8_t *data, int32_t size)
{
	Duel *d = find_duel(p);
	int32_t need, i, k;
	uint8_t *q;

	if (d == NULL || !d->isSetup) return -1;
	need = REPLAY_HEAD + d->logNum * REPLAY_INPUT;
	if (data == NULL || size < need) return need;
	q = data;
	memcpy(q, "PVR1", 4);
	q += 4;
	q = put32(q, 1);			/* version */
	for (i = 0; i < 2; i++) {
		q = put32(q, (uint32_t)d->su.level[i]);
		q = put32(q, (uint32_t)d->su.mhp[i]);
	}
	q = put32(q, d->su.seed);
	q = put32(q, (uint32_t)d->su.board);
	q = put32(q, (uint32_t)d->su.enemyAi);
	q = put32(q, (uint32_t)d->su.aiParam[0]);
	q = put32(q, (uint32_t)d->su.aiParam[1]);
	for (i = 0; i < 2; i++) {
		q = put32(q, (uint32_t)d->su.book[i].cardNum);
		for (k = 0; k < BOOK_MAX; k++) {
			q = put32(q, (uint32_t)(uint16_t)d->su.book[i].card[k].baseId |
				     ((uint32_t)(uint16_t)d->su.book[i].card[k].level << 16));
		}
	}
	q = put32(q, (uint32_t)d->logNum);
	for (i = 0; i < d->logNum; i++) {
		const Input *in = &d->log[i];
		q = put32(q, (uint32_t)in->time);
		q[0] = in->index;
		q[1] = in->kind;
		q[2] = in->handPos;
		q[3] = in->route;
		q = put32(q + 4, (uint32_t)in->position);
	}
	return need;
}

int32_t SetupReplay(void *p, const uint8_t *data, int32_t size)
{
	Duel *d = find_duel(p);
	const uint8_t *q = data;
	uint32_t v, num;
	Setup su;
	int i, k;

	if (d == NULL || data == NULL || size < REPLAY_HEAD || memcmp(q, "PVR1", 4) != 0) return -1;
	q = get32(q + 4, &v);
	if (v != 1) return -1;
	memset(&su, 0, sizeof su);
	for (i = 0; i < 2; i++) {
		q = get32(q, &v); su.level[i] = (int32_t)v;
		q = get32(q, &v); su.mhp[i] = (int32_t)v;
	}
	q = get32(q, &su.seed);
	q = get32(q, &v); su.board = (int32_t)v;
	q = get32(q, &v); su.enemyAi = (int32_t)v;
	q = get32(q, &v); su.aiParam[0] = (int32_t)v;
	q = get32(q, &v); su.aiParam[1] = (int32_t)v;
	for (i = 0; i < 2; i++) {
		q = get32(q, &v);
		su.book[i].cardNum = clamp32((int32_t)v, 0, BOOK_MAX);
		for (k = 0; k < BOOK_MAX; k++) {
			q = get32(q, &v);
			su.book[i].card[k].baseId = (int16_t)(v & 0xFFFF);
			su.book[i].card[k].level = (int16_t)(v >> 16);
		}
	}
	q = get32(q, &num);
	if (num > (uint32_t)((size - REPLAY_HEAD) / REPLAY_INPUT)) return -1;
	d->su = su;
	d->isSetup = 1;
	d->ai[0] = d->ai[1] = 0;
	build_start(d);
	reset_play(d);
	for (i = 0; i < (int)num; i++) {
		Input in;
		memset(&in, 0, sizeof in);
		q = get32(q, &v);
		in.time = (int32_t)v;
		in.index = q[0];
		in.kind = q[1];
		in.handPos = q[2];
		in.route = q[3];
		q = get32(q + 4, &v);
		in.position = (int32_t)v;
		add_input(d, &in);
	}
	d->replay = 1;
	return su.board < 0 ? 0 : su.board;
}

/* ======================================================================================
 * SpriteMesh data: a blank placeholder, one plain tile per id with the five motions
 * (Walk, Attack, Damage, Wait, Joy), two forms each
 * ====================================================================================== */

#define SPRITE_ANIMS	5
#define SPRITE_FORMS	(SPRITE_ANIMS * 2)
#define SPRITE_TEX	8

typedef struct { int32_t id; } SpriteData;

void *NewSpriteMesh(int32_t id, SpriteInfo *info)
{
	SpriteData *h = (SpriteData *)malloc(sizeof *h);

	if (h != NULL) h->id = id;
	if (info != NULL) {
		info->spriteNum = SPRITE_FORMS;		/* one quad per form */
		info->formNum = SPRITE_FORMS;
		info->animNum = SPRITE_ANIMS;
		info->texWidth = SPRITE_TEX;
		info->texHeight = SPRITE_TEX;
		info->imageSize = SPRITE_TEX * SPRITE_TEX * 2;
	}
	return h;
}

void SpriteMeshStoreData(void *handle, float *v, float *t, uint8_t *img, SpriteForm *form, SpriteAnim *anim)
{
	static const int32_t length[SPRITE_ANIMS] = { 30, 30, 20, 40, 30 };	/* frames per motion */
	int32_t id = handle != NULL ? ((SpriteData *)handle)->id : 0;
	float w, h;
	int a, f, k;

	if (id < 0) {			/* a cepter */
		w = 8.0f;
		h = 10.0f;
	} else {
		Stats cs;
		card_stats(id, 0, &cs);
		w = h = cs.size == 0 ? 7.0f : 5.0f;
	}
	for (a = 0; a < SPRITE_ANIMS; a++) {
		if (anim != NULL) {
			anim[a].formOffset = a * 2;
			anim[a].formNum = 2;
		}
		for (f = 0; f < 2; f++) {
			int n = a * 2 + f;
			float dx = 0.0f, dy = 0.0f, sh = 1.0f;
			if (f == 1) {
				switch (a) {
				case MOTION_WALK:   dy = 0.3f; break;
				case MOTION_ATTACK: dx = 0.8f; break;
				case MOTION_DAMAGE: dx = -0.5f; break;
				case MOTION_WAIT:   sh = 1.03f; break;
				default:            dy = 1.0f; break;
				}
			}
			if (form != NULL) {
				form[n].spriteOffset = n;
				form[n].spriteNum = 1;
				form[n].time = length[a] * (f + 1) / 2;
			}
			if (v != NULL) {	/* 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right; feet on the ground */
				float *p = v + n * 12;
				float l = dx - w / 2, r = dx + w / 2, b = dy - 2.5f, top = dy - 2.5f + h * sh;
				float q[12] = { l, top, 0, r, top, 0, l, b, 0, r, b, 0 };
				memcpy(p, q, sizeof q);
			}
			if (t != NULL) {
				float *p = t + n * 8;
				float q[8] = { 0, 1, 1, 1, 0, 0, 1, 0 };
				memcpy(p, q, sizeof q);
			}
		}
	}
	if (img != NULL) {		/* RGBA4444, a plain tile of a colour from the id with a darker edge */
		uint32_t c = (uint32_t)(id + 3) * 2654435761u;
		int r = 6 + (int)(c >> 28) % 10, g = 6 + (int)((c >> 20) & 15) % 10, b = 6 + (int)((c >> 12) & 15) % 10;
		for (k = 0; k < SPRITE_TEX * SPRITE_TEX; k++) {
			int x = k % SPRITE_TEX, y = k / SPRITE_TEX;
			int edge = x == 0 || y == 0 || x == SPRITE_TEX - 1 || y == SPRITE_TEX - 1;
			uint16_t px = (uint16_t)(((edge ? r / 2 : r) << 12) | ((edge ? g / 2 : g) << 8) | ((edge ? b / 2 : b) << 4) | 15);
			img[k * 2] = (uint8_t)px;
			img[k * 2 + 1] = (uint8_t)(px >> 8);
		}
	}
}

void DeleteSpriteMesh(void *handle)
{
	free(handle);
}

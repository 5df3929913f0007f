#!/usr/bin/env python3
"""Stand-in for the game's backend host (backend_host/app.py), the simulation and data server
that BackendHostClient starts and talks to.

Not the real game engine: a plain Python 3 process (standard library only) that keeps one
career in memory, generated when a club is created or taken over, and answers the actions the
app's views send, computing every answer from that state and the request. It speaks one JSON
line per request on stdin/stdout: {"action", "request_id", "payload"} in,
{"ok": true, "data": ..., "requestId": ...} or {"ok": false, "error": ...} out.
saveGame writes the career under the user's local application data (JALROVIK/career.json).
"""
import datetime
import json
import math
import os
import random
import sys

SAVE_DIR = os.path.join(os.environ.get("LOCALAPPDATA") or os.environ.get("XDG_DATA_HOME")
                        or os.path.join(os.path.expanduser("~"), ".local", "share"), "JALROVIK")
SAVE_FILE = os.path.join(SAVE_DIR, "career.json")

COUNTRIES = {
    "England": ("£", ["Premier Division", "First Division"], "English",
                ["Ashford", "Bramley", "Carlton", "Dunmore", "Elstow", "Felling", "Grantham", "Hexley",
                 "Ilford", "Kenmore", "Langley", "Marston", "Norbury", "Oakham", "Penrith", "Redhill"],
                ["Harry", "Jack", "Oliver", "George", "Alfie", "Tom", "Sam", "Ben"],
                ["Smith", "Taylor", "Brown", "Wilson", "Walker", "Wright", "Hughes", "Clarke"]),
    "Spain": ("€", ["Primera", "Segunda"], "Spanish",
              ["Albarca", "Benito", "Cazorla", "Deva", "Elche Norte", "Fuente", "Gredos", "Huerta",
               "Isla", "Jara", "Lorca", "Mora", "Nava", "Olmo", "Pinar", "Rioja"],
              ["Pablo", "Sergio", "Diego", "Javier", "Mateo", "Hugo", "Iker", "Raul"],
              ["Garcia", "Lopez", "Martin", "Sanchez", "Perez", "Gomez", "Ruiz", "Diaz"]),
    "Germany": ("€", ["Erste Liga", "Zweite Liga"], "German",
                ["Altdorf", "Bergheim", "Celle", "Dornach", "Emden", "Fulda", "Goslar", "Hameln",
                 "Ilsen", "Jena", "Kappeln", "Lahr", "Minden", "Neuss", "Olpe", "Passau"],
                ["Lukas", "Jonas", "Felix", "Leon", "Max", "Paul", "Tim", "Niklas"],
                ["Muller", "Schmidt", "Fischer", "Weber", "Meyer", "Wagner", "Becker", "Hoffmann"]),
    "Italy": ("€", ["Serie Prima", "Serie Seconda"], "Italian",
              ["Asti", "Bari Vecchia", "Cuneo", "Doria", "Empoli Alta", "Fano", "Gela", "Imola",
               "Lecco", "Massa", "Novara", "Orvieto", "Prato", "Rieti", "Siena", "Trani"],
              ["Luca", "Marco", "Matteo", "Andrea", "Davide", "Simone", "Paolo", "Enzo"],
              ["Rossi", "Russo", "Ferrari", "Esposito", "Bianchi", "Romano", "Colombo", "Ricci"]),
    "France": ("€", ["Ligue Une", "Ligue Deux"], "French",
               ["Agen", "Bastia Nord", "Cahors", "Dole", "Epinal", "Figeac", "Gap", "Honfleur",
                "Istres", "Laval", "Macon", "Nevers", "Orange", "Pau", "Rodez", "Sedan"],
               ["Lucas", "Hugo", "Louis", "Jules", "Theo", "Nathan", "Enzo", "Remi"],
               ["Martin", "Bernard", "Dubois", "Thomas", "Robert", "Petit", "Durand", "Moreau"]),
}
SUFFIXES = ["United", "City", "Athletic", "Rovers", "Town", "Albion", "Wanderers", "FC"]
CLUBS_PER_DIVISION = 8
POSITIONS = {"GK": "Goalkeeper", "DF": "Defender", "MF": "Midfielder", "FW": "Forward"}
SQUAD_SHAPE = ["GK", "GK", "DF", "DF", "DF", "DF", "DF", "DF", "MF", "MF", "MF", "MF", "MF", "MF", "FW", "FW", "FW", "FW"]
FORMATIONS = {"F442": (4, 4, 2), "F433": (4, 3, 3), "F352": (3, 5, 2), "F4231": (4, 5, 1), "F532": (5, 3, 2), "F451": (4, 5, 1)}
FACILITIES = {  # upgrade type -> (state key, base cost)
    "stadiumSeating": ("seating", 400000), "pitch": ("pitch", 250000), "stadiumFacilities": ("facilities", 300000),
    "clubShop": ("clubShop", 150000), "cafe": ("cafe", 100000), "hospitality": ("hospitality", 350000),
    "fanZone": ("fanZone", 120000), "parking": ("parking", 200000), "training": ("training", 500000),
    "medical": ("medical", 300000), "trainingGround": ("trainingGround", 400000), "sportsScience": ("sportsScience", 350000),
    "youthAcademy": ("youthAcademy", 300000), "youthRecruitment": ("youthRecruitment", 200000), "youthScouting": ("youthScouting", 150000),
}
MAX_LEVEL = 5
CUP_WEEKS = {3: "Round of 16", 6: "Quarter-finals", 9: "Semi-finals", 12: "Final"}


class GameError(Exception):
    pass


# ---------------------------------------------------------------- world and players

def make_player(rng, country, pos, quality, pid, age=None):
    _, _, nationality, _, firsts, lasts = COUNTRIES[country]
    age = age or rng.randint(18, 34)
    overall = max(35, min(92, int(rng.gauss(quality, 5))))
    potential = max(overall, min(95, overall + max(0, 28 - age) * rng.randint(0, 2)))
    wage = int(overall ** 3 / 40) // 10 * 10
    attrs = {k: max(20, min(95, overall + rng.randint(-12, 12))) for k in ("defending", "passing", "shooting", "pace", "physical")}
    attrs["goalkeeping"] = max(20, min(95, overall + rng.randint(-3, 5))) if pos == "GK" else rng.randint(10, 30)
    return dict(id=pid, name=f"{rng.choice(firsts)} {rng.choice(lasts)}", pos=pos, age=age, overall=overall,
                potential=potential, nationality=nationality, wage=wage, contractYears=rng.randint(1, 4),
                form=rng.randint(5, 8), morale=rng.choice(["Good", "Content", "Superb"]), injured=0, focus="",
                transferListed=False, loanListed=False, askingPrice=0, loanFrom=None, club=None,
                goals=0, assists=0, cleanSheets=0, appearances=0, yellowCards=0, redCards=0,
                careerGoals=0, careerAssists=0, careerCleanSheets=0, careerAppearances=0, awards=[], **attrs)


def value_of(p):
    return int(p["overall"] ** 4 / 8 * (1.4 if p["age"] < 24 else 1.0 if p["age"] < 30 else 0.6)) // 1000 * 1000


def build_world(seed):
    """Every country with its divisions, clubs and squads, the same for the same seed."""
    rng = random.Random(seed)
    clubs, players, n = {}, {}, 0
    for country, (_, divisions, _, towns, _, _) in COUNTRIES.items():
        names = towns[:]
        rng.shuffle(names)
        for tier, _ in enumerate(divisions, start=1):
            for i in range(CLUBS_PER_DIVISION):
                town = names.pop()
                cid = f"{country[:3].upper()}{tier}{i}"
                quality = (72 if tier == 1 else 62) + rng.randint(-5, 5)
                squad = []
                for pos in SQUAD_SHAPE:
                    n += 1
                    p = make_player(rng, country, pos, quality, f"p{n}")
                    p["club"] = cid
                    players[p["id"]] = p
                    squad.append(p["id"])
                clubs[cid] = dict(id=cid, name=f"{town} {rng.choice(SUFFIXES)}", short=town[:3].upper(), country=country,
                                  tier=tier, stadium=f"{town} Park", capacity=(30000 if tier == 1 else 12000) + rng.randint(0, 8) * 1000,
                                  quality=quality, squad=squad)
    return clubs, players, n


WORLD_SEED = 2026
PREVIEW = build_world(WORLD_SEED)  # what getCountries and getClubs list before a career starts

S = None  # the career


def club_of(cid):
    return S["clubs"][cid]


def my_club():
    return club_of(S["clubId"])


def player(pid):
    p = S["players"].get(str(pid))
    if p is None:
        raise GameError(f"No player with id {pid}.")
    return p


def league_clubs(tier=None):
    tier = tier or my_club()["tier"]
    return [c for c in S["clubs"].values() if c["country"] == S["country"] and c["tier"] == tier]


def league_name(tier=None):
    return COUNTRIES[S["country"]][1][(tier or my_club()["tier"]) - 1]


def symbol():
    return COUNTRIES[S["country"]][0]


def new_id(prefix):
    S["seq"] += 1
    return f"{prefix}{S['seq']}"


def message(subject, body, kind, action=False, metadata=None):
    S["inbox"].insert(0, dict(id=new_id("m"), subject=subject, body=body, type=kind, week=S["week"], season=S["season"],
                              read=False, actionRequired=action, metadata=metadata or {}))


# ---------------------------------------------------------------- career start

def start_career(country, club_id, new_club=None):
    global S
    clubs, players, n = build_world(WORLD_SEED)
    S = dict(country=country, clubId=club_id, clubs=clubs, players=players, seq=n, season=2026, week=1, inbox=[],
             rng=random.randrange(1 << 30), tactics=dict(formationCode="F442", mentalityCode="BALANCED", styleCode="DIRECT",
             pressing=10, passingDirectness=10, tempo=10, width=10, defensiveLine=10, offsideTrap=False,
             counterAttack=False, playOutFromBack=False), teamFocus="general", selection=[], forced=None, firstHalf=None,
             levels={k: 1 for k, _ in FACILITIES.values()}, ticketPrice=25, allocation=50, sold=0, bought=0,
             scouts=[], reports=[], youth=[], freeAgents=[], listings={}, offers={}, pendingDeal=None, trophies=[],
             history=[], streak=dict(win=0, unbeaten=0, bestWin=0, bestUnbeaten=0), results=[], seasonSummary=None,
             highestAttendance=0, played=set())
    rng = random.Random(S["rng"])
    if new_club:
        # A created club takes the place of the weakest club of the bottom division.
        bottom = min((c for c in clubs.values() if c["country"] == country and c["tier"] == len(COUNTRIES[country][1])),
                     key=lambda c: c["quality"])
        bottom.update(name=new_club["clubName"], short=(new_club.get("shortName") or new_club["clubName"][:3]).upper(),
                      stadium=new_club.get("stadiumName") or new_club["clubName"] + " Ground", capacity=8000)
        S["clubId"] = bottom["id"]
    club = my_club()
    S["balance"] = 4000000 if club["tier"] == 1 else 1500000
    S["transferBudget"] = S["balance"] * S["allocation"] // 100
    S["wageBudget"] = int(weekly_wages() * 1.2)
    for _ in range(12):
        S["seq"] += 1
        p = make_player(rng, country, rng.choice(list(POSITIONS)), 60, f"p{S['seq']}")
        S["players"][p["id"]] = p
        S["freeAgents"].append(p["id"])
    refresh_listings(rng)
    youth_intake(rng)
    new_season_setup()
    auto_select()
    message("Welcome to " + club["name"], f"The board welcomes you as manager of {club['name']}. Good luck in the {league_name()}.", "Board")
    save()
    return {"dashboard": dashboard()}


def new_season_setup():
    ids = [c["id"] for c in league_clubs()]
    random.Random(S["rng"] + S["season"]).shuffle(ids)
    rounds = []
    fixed, rest = ids[0], ids[1:]
    for r in range(len(ids) - 1):
        order = [fixed] + rest
        pairs = [(order[i], order[-1 - i]) for i in range(len(ids) // 2)]
        rounds.append([(a, b) if r % 2 == 0 else (b, a) for a, b in pairs])
        rest = rest[-1:] + rest[:-1]
    S["fixtures"] = rounds + [[(b, a) for a, b in rnd] for rnd in rounds]
    S["table"] = {cid: dict(played=0, wins=0, draws=0, losses=0, goalsFor=0, goalsAgainst=0) for cid in ids}
    S["played"] = set()
    S["week"] = 1
    cup = [c["id"] for c in S["clubs"].values() if c["country"] == S["country"]]
    random.Random(S["rng"] - S["season"]).shuffle(cup)
    S["cup"] = dict(name=COUNTRIES[S["country"]][2].split()[0] + " Cup", alive=cup, ties=list(zip(cup[::2], cup[1::2])))
    S["objectives"] = [
        dict(type="LeaguePosition", description=f"Finish in the top {4 if my_club()['tier'] == 1 else 3} of the {league_name()}",
             priority="High", targetValue=4 if my_club()["tier"] == 1 else 3),
        dict(type="Points", description="Win at least 20 league points", priority="Medium", targetValue=20),
        dict(type="Finances", description="Keep the club balance above zero", priority="Medium", targetValue=0),
    ]


def youth_intake(rng):
    level = S["levels"]["youthAcademy"]
    for _ in range(2 + S["levels"]["youthRecruitment"]):
        S["seq"] += 1
        p = make_player(rng, S["country"], rng.choice(list(POSITIONS)), 44 + level * 3, f"p{S['seq']}", age=rng.randint(15, 17))
        p["potential"] = min(95, p["overall"] + 15 + S["levels"]["youthScouting"] * 3 + rng.randint(0, 10))
        p["wage"] = 300
        S["players"][p["id"]] = p
        S["youth"].append(p["id"])


def refresh_listings(rng):
    S["listings"] = {}
    others = [p for p in S["players"].values() if p["club"] and p["club"] != S["clubId"]]
    for p in rng.sample(others, min(60, len(others))):
        kind = "Loan" if rng.random() < 0.25 else "Transfer"
        S["listings"][p["id"]] = dict(kind=kind, price=value_of(p) // (5 if kind == "Loan" else 1))


# ---------------------------------------------------------------- views of the state

def weekly_wages():
    return sum(player(pid)["wage"] for pid in my_club()["squad"])


def dashboard():
    club, row = my_club(), table_rows()
    fixture = my_fixture()
    return dict(club=dict(name=club["name"], country=club["country"], stadium=club["stadium"], budget=S["balance"],
                          transferBudget=S["transferBudget"], weeklyWages=weekly_wages(), currencySymbol=symbol()),
                league=dict(name=league_name(), season=f"{S['season']}/{(S['season'] + 1) % 100:02d}",
                            position=next(r["position"] for r in row if r["isPlayerClub"]), clubCount=len(row),
                            week=S["week"], totalWeeks=len(S["fixtures"])),
                fixture=dict(hasFixture=fixture is not None, competition=league_name() if fixture else "",
                             opponent=fixture[2]["name"] if fixture else "", venue=fixture[3] if fixture else "",
                             stage=f"Week {S['week']}" if fixture else ""),
                inbox=dict(unread=sum(1 for m in S["inbox"] if not m["read"])),
                currentDate=current_date())


def current_date():
    day = datetime.date(S["season"], 8, 8) + datetime.timedelta(weeks=S["week"] - 1)
    return day.strftime("%A %d %B %Y")


def my_fixture():
    """(home, away, opponent club, "Home"/"Away") of this week's league match, or None."""
    if S["week"] > len(S["fixtures"]) or S["week"] in S["played"]:
        return None
    for home, away in S["fixtures"][S["week"] - 1]:
        if S["clubId"] in (home, away):
            mine_home = home == S["clubId"]
            return club_of(home), club_of(away), club_of(away if mine_home else home), "Home" if mine_home else "Away"
    return None


def table_rows(tier=None):
    table = S["table"]
    rows = []
    for cid, t in table.items():
        points = t["wins"] * 3 + t["draws"]
        rows.append(dict(clubName=club_of(cid)["name"], points=points, goalDifference=t["goalsFor"] - t["goalsAgainst"],
                         isPlayerClub=cid == S["clubId"], clubId=cid, **t))
    rows.sort(key=lambda r: (-r["points"], -r["goalDifference"], -r["goalsFor"], r["clubName"]))
    for i, r in enumerate(rows, start=1):
        r["position"] = i
    return rows


def squad_item(p):
    return dict(id=p["id"], name=p["name"], position=POSITIONS[p["pos"]], overall=p["overall"], available=p["injured"] == 0,
                selected=p["id"] in S["selection"], unavailableReason=f"Injured ({p['injured']} weeks)" if p["injured"] else "",
                age=p["age"], form=p["form"], goals=p["goals"], assists=p["assists"], cleanSheets=p["cleanSheets"],
                appearances=p["appearances"], yellowCards=p["yellowCards"], redCards=p["redCards"], wage=p["wage"],
                contractYears=p["contractYears"], value=value_of(p), potential=p["potential"], positionGroup=p["pos"],
                slot=POSITIONS[p["pos"]] if p["id"] in S["selection"] else "", fit="Natural" if p["id"] in S["selection"] else "",
                morale=p["morale"], contractExpirySeason=str(S["season"] + p["contractYears"]), awards=p["awards"],
                transferListed=p["transferListed"], loanListed=p["loanListed"], careerGoals=p["careerGoals"] + p["goals"],
                careerAppearances=p["careerAppearances"] + p["appearances"], careerAssists=p["careerAssists"] + p["assists"],
                careerCleanSheets=p["careerCleanSheets"] + p["cleanSheets"])


def formation_slots():
    d, m, f = FORMATIONS[S["tactics"]["formationCode"]]
    return ["Goalkeeper"] + ["Defender"] * d + ["Midfielder"] * m + ["Forward"] * f


def squad_response():
    slots = formation_slots()
    chosen = [POSITIONS[player(pid)["pos"]] for pid in S["selection"]]
    missing = slots[:]
    out = []
    for pid, pos in zip(S["selection"], chosen):
        if pos in missing:
            missing.remove(pos)
        else:
            out.append(player(pid)["name"])
    return dict(clubName=my_club()["name"], selectedCount=len(S["selection"]), formation=S["tactics"]["formationCode"][1:],
                formationSlots=slots, missingSlots=missing, outOfPosition=out,
                players=[squad_item(player(pid)) for pid in my_club()["squad"]])


def best_eleven(cid):
    squad = [player(pid) for pid in club_of(cid)["squad"] if player(pid)["injured"] == 0]
    squad.sort(key=lambda p: -p["overall"])
    slots = formation_slots() if cid == S["clubId"] else ["Goalkeeper", "Defender", "Defender", "Defender", "Defender",
                                                          "Midfielder", "Midfielder", "Midfielder", "Midfielder", "Forward", "Forward"]
    picked = []
    for slot in slots:
        p = next((p for p in squad if POSITIONS[p["pos"]] == slot and p not in picked), None)
        if p:
            picked.append(p)
    picked += [p for p in squad if p not in picked][:11 - len(picked)]
    return [p["id"] for p in picked]


def auto_select():
    S["selection"] = best_eleven(S["clubId"])


def market_player(pid, kind, price):
    p = player(pid)
    club = club_of(p["club"]) if p["club"] else None
    return dict(listingId="L" + pid, playerId=pid, name=p["name"], position=POSITIONS[p["pos"]], positionCode=p["pos"],
                listingType=kind, overall=p["overall"], age=p["age"], nationality=p["nationality"],
                club=club["name"] if club else "Free agent", clubId=club["id"] if club else "", askingPrice=price,
                wage=p["wage"], desiredWage=int(p["wage"] * 1.1), minimumWage=int(p["wage"] * 0.9),
                tags=["Young talent"] if p["age"] < 21 and p["potential"] > 75 else [])


def player_detail(p):
    club = club_of(p["club"]) if p["club"] else None
    scouted = any(r["id"] == p["id"] for r in S["reports"])
    return dict(name=p["name"], position=POSITIONS[p["pos"]], age=p["age"], overall=p["overall"], nationality=p["nationality"],
                club=club["name"] if club else "Free agent", potential=p["potential"] if scouted or p["club"] == S["clubId"] else 0,
                goalkeeping=p["goalkeeping"], defending=p["defending"], passing=p["passing"], shooting=p["shooting"],
                pace=p["pace"], physical=p["physical"], appearances=p["appearances"], goals=p["goals"], assists=p["assists"],
                cleanSheets=p["cleanSheets"], careerAppearances=p["careerAppearances"] + p["appearances"],
                careerGoals=p["careerGoals"] + p["goals"], careerAssists=p["careerAssists"] + p["assists"],
                careerCleanSheets=p["careerCleanSheets"] + p["cleanSheets"], value=value_of(p), wage=p["wage"],
                contractYears=p["contractYears"], moraleText=p["morale"], fitness=100 - p["injured"] * 10,
                scouted=scouted, shortlisted=False)


def upgrade_info(key, base):
    level = S["levels"][key]
    cost = base * (level + 1)
    return dict(currentLevel=level, nextLevel=min(MAX_LEVEL, level + 1), maxLevel=MAX_LEVEL, cost=cost,
                canUpgrade=level < MAX_LEVEL and S["balance"] >= cost, isMaxed=level >= MAX_LEVEL)


def facility_income():
    lv = S["levels"]
    return sum(lv[k] for k in ("clubShop", "cafe", "hospitality", "fanZone", "parking")) * 6000


def upkeep():
    return sum(S["levels"].values()) * 2500 + my_club()["capacity"] // 10


def expected_attendance(club=None):
    club = club or my_club()
    seating = S["levels"]["seating"] if club["id"] == S["clubId"] else 2
    share = min(1.0, 0.45 + seating * 0.06 + (20 - min(S["ticketPrice"], 60)) * 0.01)
    return int(club["capacity"] * max(0.2, share))


def infrastructure():
    lv, club = S["levels"], my_club()
    info = {k: upgrade_info(key, base) for k, (key, base) in FACILITIES.items()}
    capacity_cost = 2000 * 900
    return dict(
        club=dict(name=club["name"], budget=S["balance"], balance=S["balance"], transferBudget=S["transferBudget"],
                  ticketPrice=S["ticketPrice"], weeklyUpkeep=upkeep(), weeklyFacilityIncome=facility_income(),
                  estimatedHomeGateRevenue=expected_attendance() * S["ticketPrice"]),
        stadium=dict(name=club["stadium"], capacity=club["capacity"], seatingLevel=lv["seating"], pitchQuality=lv["pitch"],
                     facilitiesLevel=lv["facilities"], clubShopLevel=lv["clubShop"], cafeLevel=lv["cafe"],
                     hospitalityLevel=lv["hospitality"], fanZoneLevel=lv["fanZone"], parkingLevel=lv["parking"],
                     weeklyFacilityIncome=facility_income(),
                     upgrades=dict(capacity=dict(currentCapacity=club["capacity"], suggestedIncrease=2000,
                                                 suggestedTarget=min(60000, club["capacity"] + 2000), cost=capacity_cost,
                                                 canUpgrade=club["capacity"] < 60000 and S["balance"] >= capacity_cost,
                                                 isMaxed=club["capacity"] >= 60000),
                                   seating=info["stadiumSeating"], pitch=info["pitch"], facilities=info["stadiumFacilities"])),
        commercial=dict(clubShop=info["clubShop"], cafe=info["cafe"], hospitality=info["hospitality"],
                        fanZone=info["fanZone"], parking=info["parking"]),
        training=dict(level=lv["training"], medicalLevel=lv["medical"], intensity=5, trainingGroundLevel=lv["trainingGround"],
                      sportsScienceLevel=lv["sportsScience"],
                      upgrades=dict(training=info["training"], medical=info["medical"], trainingGround=info["trainingGround"],
                                    sportsScience=info["sportsScience"])),
        youth=dict(academyLevel=lv["youthAcademy"], upgrades=dict(academy=info["youthAcademy"], recruitment=info["youthRecruitment"], scouting=info["youthScouting"])))


def sponsorship():
    return 90000 if my_club()["tier"] == 1 else 35000


def finances():
    wages = weekly_wages()
    gate = expected_attendance() * S["ticketPrice"]
    net = sponsorship() + facility_income() + gate // 2 - wages - upkeep()
    club = my_club()
    return dict(budget=S["balance"], transferBudget=S["transferBudget"], transferSpendingLimit=max(0, S["balance"]),
                balance=S["balance"], debt=max(0, -S["balance"]), currencySymbol=symbol(), ticketPrice=S["ticketPrice"],
                leagueName=league_name(), leagueTier=club["tier"], boardConfidence=board_confidence(),
                statusMessage="Finances are healthy." if net >= 0 else "The club is losing money each week.",
                wageBudgetWeekly=S["wageBudget"], wageBudgetRemaining=S["wageBudget"] - wages,
                allocationPercent=S["allocation"], projectedMonthlyNet=net * 4,
                wagePressurePercent=wages * 100 // max(1, S["wageBudget"]),
                weekly=dict(sponsorship=sponsorship(), commercialIncome=facility_income(), facilityRevenue=facility_income(),
                            estimatedHomeGateRevenue=gate, wages=wages, upkeep=upkeep(), net=net),
                seasonTransfers=dict(soldIncome=S["sold"], boughtSpend=S["bought"]),
                club=dict(name=club["name"], stadium=club["stadium"], country=club["country"]))


def board_confidence():
    row = next(r for r in table_rows() if r["isPlayerClub"])
    return max(0, min(100, 80 - (row["position"] - 1) * 5 + (10 if S["balance"] > 0 else -20)))


def objectives():
    row = next(r for r in table_rows() if r["isPlayerClub"])
    out = []
    for o in S["objectives"]:
        current = {"LeaguePosition": row["position"], "Points": row["points"], "Finances": S["balance"]}[o["type"]]
        met = current <= o["targetValue"] if o["type"] == "LeaguePosition" else current >= o["targetValue"]
        out.append(dict(o, currentValue=current, met=met))
    return out


# ---------------------------------------------------------------- matches

def strength(ids):
    return sum(player(pid)["overall"] for pid in ids) / max(1, len(ids))


def goals(rng, attack, defence, home):
    lam = max(0.2, 1.35 + (attack - defence) / 12 + (0.25 if home else 0))
    n, p, limit = 0, rng.random(), math.exp(-lam)
    while p > limit:
        n += 1
        p *= rng.random()
    return n


def events_for(rng, team, ids, count, minutes, kind="Goal"):
    out = []
    outfield = [pid for pid in ids if player(pid)["pos"] != "GK"] or ids
    for _ in range(count):
        scorer = player(rng.choice([pid for pid in outfield if player(pid)["pos"] in ("FW", "MF")] or outfield))
        assist = player(rng.choice([pid for pid in outfield if pid != scorer["id"]] or outfield))
        minute = rng.randint(*minutes)
        if kind == "Goal":
            text = f"{minute}' GOAL! {scorer['name']} scores for {team['name']}, set up by {assist['name']}."
            out.append(dict(minute=minute, type=kind, team=team["name"], player=scorer["name"], assist=assist["name"],
                            commentary=text, _scorer=scorer["id"], _assist=assist["id"]))
        else:
            text = {"Shot Saved": f"{minute}' {scorer['name']} forces a save for {team['name']}.",
                    "Shot Wide": f"{minute}' {scorer['name']} fires wide for {team['name']}.",
                    "Yellow Card": f"{minute}' {scorer['name']} of {team['name']} is booked."}[kind]
            out.append(dict(minute=minute, type=kind, team=team["name"], player=scorer["name"], assist="", commentary=text,
                            _scorer=scorer["id"]))
    return out


def play_half(rng, home, away, home_ids, away_ids, minutes, forced_home=None, forced_away=None):
    hs, as_ = strength(home_ids), strength(away_ids)
    hg = forced_home if forced_home is not None else goals(rng, hs, as_, True) // 2 + (1 if rng.random() < 0.15 else 0)
    ag = forced_away if forced_away is not None else goals(rng, as_, hs, False) // 2 + (1 if rng.random() < 0.1 else 0)
    ev = events_for(rng, home, home_ids, hg, minutes) + events_for(rng, away, away_ids, ag, minutes)
    for kind in ("Shot Saved", "Shot Wide", "Yellow Card"):
        ev += events_for(rng, home, home_ids, rng.randint(0, 2), minutes, kind)
        ev += events_for(rng, away, away_ids, rng.randint(0, 2), minutes, kind)
    ev.sort(key=lambda e: e["minute"])
    return hg, ag, ev


def record_result(home_id, away_id, hg, ag):
    for cid, f, a in ((home_id, hg, ag), (away_id, ag, hg)):
        t = S["table"][cid]
        t["played"] += 1
        t["goalsFor"] += f
        t["goalsAgainst"] += a
        t["wins" if f > a else "draws" if f == a else "losses"] += 1


def credit(ids, ev, conceded_by):
    for pid in ids:
        player(pid)["appearances"] += 1
    for e in ev:
        if e["type"] == "Goal":
            player(e["_scorer"])["goals"] += 1
            player(e["_assist"])["assists"] += 1
        elif e["type"] == "Yellow Card":
            player(e["_scorer"])["yellowCards"] += 1
    if conceded_by == 0:
        for pid in ids:
            if player(pid)["pos"] in ("GK", "DF"):
                player(pid)["cleanSheets"] += 1


def quick_match(rng, home_id, away_id):
    hi, ai = best_eleven(home_id), best_eleven(away_id)
    if S["clubId"] in (home_id, away_id):
        (hi if home_id == S["clubId"] else ai)[:] = my_eleven()
    h1, a1, e1 = play_half(rng, club_of(home_id), club_of(away_id), hi, ai, (1, 45))
    h2, a2, e2 = play_half(rng, club_of(home_id), club_of(away_id), hi, ai, (46, 90))
    return h1 + h2, a1 + a2, e1 + e2, hi, ai


def my_eleven():
    if len(S["selection"]) < 11 or any(player(pid)["injured"] for pid in S["selection"]):
        auto_select()
    return S["selection"][:]


def play_round(rng, skip_mine=False):
    """Plays this week's league round (and cup ties), returning the lines of the other results."""
    lines = []
    for home, away in S["fixtures"][S["week"] - 1]:
        if skip_mine and S["clubId"] in (home, away):
            continue
        hg, ag, ev, hi, ai = quick_match(rng, home, away)
        record_result(home, away, hg, ag)
        if S["clubId"] in (home, away):
            my_match_done(home, away, hg, ag, ev, hi, ai)
        else:
            credit(hi, [e for e in ev if e["team"] == club_of(home)["name"]], ag)
            credit(ai, [e for e in ev if e["team"] == club_of(away)["name"]], hg)
            lines.append(f"{league_name()}: {club_of(home)['name']} {hg} - {ag} {club_of(away)['name']}")
    S["played"].add(S["week"])
    draws = play_cup(rng, lines)
    return lines, draws


def play_cup(rng, lines):
    cup = S["cup"]
    stage = CUP_WEEKS.get(S["week"])
    if not stage or not cup["ties"]:
        return []
    winners = []
    for home, away in cup["ties"]:
        hg, ag = goals(rng, club_of(home)["quality"], club_of(away)["quality"], True), goals(rng, club_of(away)["quality"], club_of(home)["quality"], False)
        win = home if hg > ag or (hg == ag and rng.random() < 0.5) else away
        extra = " (won on penalties)" if hg == ag else ""
        lines.append(f"{cup['name']} {stage}: {club_of(home)['name']} {hg} - {ag} {club_of(away)['name']}{extra}")
        winners.append(win)
    rng.shuffle(winners)
    cup["alive"] = winners
    cup["ties"] = list(zip(winners[::2], winners[1::2]))
    if len(winners) == 1:
        if winners[0] == S["clubId"]:
            S["trophies"].append(dict(competition=cup["name"], season=S["season"]))
            message("Cup winners!", f"{my_club()['name']} have won the {cup['name']}.", "Board")
        return [dict(active=False, name=cup["name"], draw=[f"Winners: {club_of(winners[0])['name']}"])]
    nxt = next(CUP_WEEKS[w] for w in sorted(CUP_WEEKS) if w > S["week"])
    return [dict(active=True, name=f"{cup['name']} {nxt} draw",
                 draw=[f"{club_of(h)['name']} v {club_of(a)['name']}" for h, a in cup["ties"]])]


def my_match_done(home, away, hg, ag, ev, hi, ai):
    mine_home = home == S["clubId"]
    my_ids, my_goals, their_goals = (hi, hg, ag) if mine_home else (ai, ag, hg)
    credit(my_ids, [e for e in ev if e["team"] == my_club()["name"]], their_goals)
    st = S["streak"]
    st["win"] = st["win"] + 1 if my_goals > their_goals else 0
    st["unbeaten"] = st["unbeaten"] + 1 if my_goals >= their_goals else 0
    st["bestWin"], st["bestUnbeaten"] = max(st["bestWin"], st["win"]), max(st["bestUnbeaten"], st["unbeaten"])
    attendance = expected_attendance(club_of(home))
    if mine_home:
        S["balance"] += attendance * S["ticketPrice"]
        S["highestAttendance"] = max(S["highestAttendance"], attendance)
    S["results"].append(dict(season=S["season"], home=club_of(home)["name"], away=club_of(away)["name"], hg=hg, ag=ag,
                             mineHome=mine_home))
    season_records()  # the club's all-time records, before anyone can leave
    return attendance


def public_events(ev):
    return [{k: v for k, v in e.items() if not k.startswith("_")} for e in ev]


def play_first_half():
    fixture = my_fixture()
    if fixture is None:
        raise GameError("There is no match to play this week.")
    home, away, _, venue = fixture
    rng = random.Random()
    mine = my_eleven()
    theirs = best_eleven(away["id"] if venue == "Home" else home["id"])
    hi, ai = (mine, theirs) if venue == "Home" else (theirs, mine)
    forced = S["forced"]
    fh = (forced["homeGoals"] + 1) // 2 if forced else None
    fa = (forced["awayGoals"] + 1) // 2 if forced else None
    hg, ag, ev = play_half(rng, home, away, hi, ai, (1, 45), fh, fa)
    ev = [dict(minute=0, type="Kick Off", team="", player="", assist="", commentary=f"Kick off: {home['name']} against {away['name']}.")] + ev
    ev.append(dict(minute=45, type="Half Time", team="", player="", assist="", commentary=f"Half time: {home['name']} {hg} - {ag} {away['name']}."))
    S["firstHalf"] = dict(home=home["id"], away=away["id"], hg=hg, ag=ag, events=ev, hi=hi, ai=ai)
    squad = [dict(id=p["id"], name=p["name"], position=POSITIONS[p["pos"]], overall=p["overall"], onPitch=p["id"] in mine)
             for p in map(player, my_club()["squad"]) if p["injured"] == 0]
    return dict(homeGoals=hg, awayGoals=ag, competition=league_name(), stage=f"Week {S['week']}", venue=venue,
                homeTeam=home["name"], awayTeam=away["name"], events=public_events(ev), squad=squad)


def play_second_half(payload):
    fh = S["firstHalf"]
    if fh is None or my_fixture() is None:
        raise GameError("Play the first half first.")
    mine_home = fh["home"] == S["clubId"]
    mine = fh["hi"] if mine_home else fh["ai"]
    for sub in payload.get("substitutions") or []:
        out_id, in_id = str(sub.get("playerOutId")), str(sub.get("playerInId"))
        if out_id in mine and in_id in my_club()["squad"] and in_id not in mine:
            mine[mine.index(out_id)] = in_id
    home, away = club_of(fh["home"]), club_of(fh["away"])
    forced = S["forced"]
    fh2 = forced["homeGoals"] - fh["hg"] if forced else None
    fa2 = forced["awayGoals"] - fh["ag"] if forced else None
    rng = random.Random()
    hg, ag, ev = play_half(rng, home, away, fh["hi"], fh["ai"], (46, 90), fh2, fa2)
    hg, ag = hg + fh["hg"], ag + fh["ag"]
    stoppage = rng.randint(1, 5)
    events = fh["events"] + ev + [dict(minute=90 + stoppage, type="Full Time", team="", player="", assist="",
                                       commentary=f"Full time: {home['name']} {hg} - {ag} {away['name']}.")]
    record_result(home["id"], away["id"], hg, ag)
    attendance = my_match_done(home["id"], away["id"], hg, ag, events, fh["hi"], fh["ai"])
    S["firstHalf"], S["forced"] = None, None
    others, draws = play_round(rng, skip_mine=True)
    return dict(phase="FullTime",
                match=dict(week=S["week"], competition=league_name(), stage=f"Week {S['week']}", attendance=attendance,
                           venue="Home" if mine_home else "Away", stadium=home["stadium"], homeTeam=home["name"],
                           awayTeam=away["name"], homeGoals=hg, awayGoals=ag, stoppageTime=stoppage,
                           scoreLine=f"{home['name']} {hg} - {ag} {away['name']}", events=public_events(events)),
                otherResults=others, cupDraws=draws, dashboard=dashboard(),
                leagueTable=league_table())


# ---------------------------------------------------------------- the week

def advance_week():
    if S["week"] > len(S["fixtures"]):
        raise GameError("The season is over. Start the next season.")
    rng = random.Random()
    if S["week"] not in S["played"]:
        play_round(rng)
    S["balance"] += sponsorship() + facility_income() - weekly_wages() - upkeep()
    for pid in my_club()["squad"]:
        p = player(pid)
        p["injured"] = max(0, p["injured"] - (1 + S["levels"]["medical"] // 3))
        grow = (S["levels"]["training"] + (2 if p["focus"] else 0)) * 0.04
        if p["overall"] < p["potential"] and rng.random() < grow:
            p["overall"] += 1
        if p["injured"] == 0 and rng.random() < 0.02:
            p["injured"] = rng.randint(1, 4)
            message(f"{p['name']} injured", f"{p['name']} picked up an injury in training and is out for {p['injured']} weeks.", "Medical")
    for a in S["scouts"]:
        if a["weeksRemaining"] > 0:
            a["weeksRemaining"] -= 1
            if a["weeksRemaining"] == 0:
                finish_scouting(a)
    for pid in [pid for pid in my_club()["squad"] if player(pid)["transferListed"] or player(pid)["loanListed"]]:
        p = player(pid)
        if rng.random() < 0.5 and not any(o["playerId"] == pid for o in S["offers"].values()):
            buyer = rng.choice([c for c in S["clubs"].values() if c["id"] != S["clubId"]])
            fee = int(p["askingPrice"] * rng.uniform(0.8, 1.1)) // 1000 * 1000
            oid = new_id("o")
            S["offers"][oid] = dict(playerId=pid, clubId=buyer["id"], fee=fee, loan=p["loanListed"])
            kind = "a loan" if p["loanListed"] else "a transfer"
            message(f"Offer for {p['name']}", f"{buyer['name']} offer {symbol()}{fee:,} for {kind} of {p['name']}.", "Transfer",
                    action=True, metadata={"offer_id": oid})
    S["week"] += 1
    return {"dashboard": dashboard()}


def finish_scouting(a):
    clubs = [c for c in S["clubs"].values() if c["country"] == a["country"] and c["tier"] == a["tier"] and c["id"] != S["clubId"]]
    found = sorted((player(pid) for c in clubs for pid in c["squad"]), key=lambda p: -(p["potential"] + p["overall"]))[:5]
    for p in found:
        if not any(r["id"] == p["id"] for r in S["reports"]):
            S["reports"].append(dict(id=p["id"], notes=f"Potential around {p['potential']}. " +
                                     ("Ready for first-team football." if p["overall"] >= 70 else "One for the future.")))
    message("Scouting report", f"Your scout has finished in {a['country']} tier {a['tier']} and reported on {len(found)} players.", "Scouting")


def season_end():
    if S["week"] <= len(S["fixtures"]):
        raise GameError("The season is not over yet.")
    if S["seasonSummary"] is None:
        rows = table_rows()
        mine = next(r for r in rows if r["isPlayerClub"])
        prize = (len(rows) - mine["position"] + 1) * (150000 if my_club()["tier"] == 1 else 60000)
        S["balance"] += prize
        if mine["position"] == 1:
            S["trophies"].append(dict(competition=league_name(), season=S["season"]))
        squad = [player(pid) for pid in my_club()["squad"]]
        top = max(squad, key=lambda p: p["goals"])
        awards = [f"Top scorer: {top['name']} ({top['goals']} goals)"] if top["goals"] else []
        best = max(squad, key=lambda p: p["overall"])
        awards.append(f"Player of the season: {best['name']}")
        best["awards"].append(f"Player of the season {S['season']}")
        met = sum(o["met"] for o in objectives())
        tier = my_club()["tier"]
        up = tier > 1 and mine["position"] == 1
        down = tier < len(COUNTRIES[S["country"]][1]) and mine["position"] == len(rows)
        S["history"].append(dict(season=S["season"], position=mine["position"], tier=tier, points=mine["points"],
                                 goalsFor=mine["goalsFor"], goalDifference=mine["goalDifference"]))
        S["seasonSummary"] = dict(
            season=f"{S['season']}/{(S['season'] + 1) % 100:02d}", clubName=my_club()["name"], leagueName=league_name(),
            finalPosition=mine["position"], totalClubs=len(rows), points=mine["points"], goalsFor=mine["goalsFor"],
            goalsAgainst=mine["goalsAgainst"], prizeMoney=prize, currency=symbol(),
            verdict="Champions!" if mine["position"] == 1 else "Promoted!" if up else "Relegated." if down
            else "A solid season." if mine["position"] <= len(rows) // 2 else "A season to forget.",
            playoffStatus="Promoted as champions." if up else "", inPlayoffSpot=up,
            leagueTable=[{k: r[k] for k in ("position", "clubName", "played", "wins", "draws", "losses", "goalDifference",
                                            "points", "isPlayerClub")} for r in rows],
            awards=awards, boardAssessment=f"The board notes {met} of {len(S['objectives'])} objectives met.",
            contractExpiries=[f"{p['name']} ({POSITIONS[p['pos']]})" for p in squad if p["contractYears"] <= 1])
    return S["seasonSummary"]


def start_new_season():
    season_end()  # the summary, prize money and trophies come first
    rows = table_rows()
    tier = my_club()["tier"]
    tiers = len(COUNTRIES[S["country"]][1])
    # The champions of a lower division swap places with the bottom club of the one above.
    if tier < tiers:
        last = club_of(rows[-1]["clubId"])
        up = max(league_clubs(tier + 1), key=lambda c: c["quality"])
        last["tier"], up["tier"] = tier + 1, tier
    if tier > 1:
        first = club_of(rows[0]["clubId"])
        down = min(league_clubs(tier - 1), key=lambda c: c["quality"])
        first["tier"], down["tier"] = tier - 1, tier
    for p in [p for p in S["players"].values() if p["loanFrom"]]:  # loans, in and out, end with the season
        club_of(p["club"])["squad"].remove(p["id"])
        club_of(p["loanFrom"])["squad"].append(p["id"])
        p.update(club=p["loanFrom"], loanFrom=None, contractYears=2 if p["club"] == S["clubId"] else p["contractYears"])
    released = []
    for p in S["players"].values():
        p["age"] += 1
        for k in ("Goals", "Assists", "CleanSheets", "Appearances"):
            p["career" + k] += p[k[0].lower() + k[1:]]
            p[k[0].lower() + k[1:]] = 0
        p["yellowCards"] = p["redCards"] = 0
        if p["club"]:
            p["contractYears"] -= 1
            if p["contractYears"] <= 0:
                if p["club"] == S["clubId"]:
                    released.append(p["name"])
                    my_club()["squad"].remove(p["id"])
                    p["club"] = None
                    S["freeAgents"].append(p["id"])
                else:
                    p["contractYears"] = 2
    S["selection"] = [pid for pid in S["selection"] if pid in my_club()["squad"]]
    S["season"] += 1
    S["seasonSummary"], S["offers"] = None, {}
    S["sold"] = S["bought"] = S["highestAttendance"] = 0
    S["streak"]["win"] = S["streak"]["unbeaten"] = 0
    rng = random.Random()
    youth_intake(rng)
    refresh_listings(rng)
    new_season_setup()
    text = f"Season {S['season']}/{(S['season'] + 1) % 100:02d} begins in the {league_name()}."
    if released:
        text += " Out of contract: " + ", ".join(released) + "."
    message("New season", text, "Board")
    return {"message": text}


# ---------------------------------------------------------------- saving

def encode(state):
    return dict(state, played=sorted(state["played"]), fixtures=state["fixtures"], cup=dict(state["cup"], ties=[list(t) for t in state["cup"]["ties"]]))


def save():
    os.makedirs(SAVE_DIR, exist_ok=True)
    tmp = SAVE_FILE + ".tmp"
    with open(tmp, "w", encoding="utf-8") as f:
        json.dump(encode(S), f)
    os.replace(tmp, SAVE_FILE)


def save_game(_):
    return {"message": "Career saved."}  # needs() saves after every change


def load():
    global S
    if not os.path.exists(SAVE_FILE):
        raise GameError("There is no saved career on this computer.")
    with open(SAVE_FILE, encoding="utf-8") as f:
        S = json.load(f)
    S["played"] = set(S["played"])
    S["fixtures"] = [[tuple(m) for m in rnd] for rnd in S["fixtures"]]
    S["cup"]["ties"] = [tuple(t) for t in S["cup"]["ties"]]
    return {"dashboard": dashboard()}


# ---------------------------------------------------------------- actions

AUTH = {"username": ""}


def need_career():
    if S is None:
        raise GameError("No career is loaded. Start a new game or load one.")


def bootstrap(_=None):
    return dict(auth=dict(loggedIn=bool(AUTH["username"]), username=AUTH["username"]),
                menu=dict(hasLocalSave=os.path.exists(SAVE_FILE), cloudSaveCount=0, cloudSaves=[]))


def sign_in(p):
    AUTH["username"] = p.get("username", "")
    return bootstrap()


def countries(_):
    clubs = PREVIEW[0].values()
    return {"countries": [dict(name=n, topLeague=d[1][0], divisions=len(d[1]), realDivisions=0,
                               clubs=sum(1 for c in clubs if c["country"] == n), currency=d[0]) for n, d in COUNTRIES.items()]}


def clubs_of_country(p):
    country = p.get("country")
    if country not in COUNTRIES:
        raise GameError(f"Unknown country {country}.")
    return dict(country=country, divisions=[
        dict(tier=t, name=name, clubs=[dict(name=c["name"], stadium=c["stadium"], short=c["short"], capacity=c["capacity"], real=False)
                                       for c in PREVIEW[0].values() if c["country"] == country and c["tier"] == t])
        for t, name in enumerate(COUNTRIES[country][1], start=1)])


def take_over(p):
    club = next((c for c in PREVIEW[0].values() if c["country"] == p.get("country") and c["name"] == p.get("clubName")), None)
    if club is None:
        raise GameError(f"No club named {p.get('clubName')} in {p.get('country')}.")
    return start_career(club["country"], club["id"])


def create_club(p):
    if p.get("country") not in COUNTRIES:
        raise GameError(f"Unknown country {p.get('country')}.")
    if not (p.get("clubName") or "").strip():
        raise GameError("Give your club a name.")
    return start_career(p["country"], None, new_club=p)


def league_table(_=None):
    rows = [{k: v for k, v in r.items() if k != "clubId"} for r in table_rows()]
    return dict(leagueName=league_name(), rows=rows, playerPosition=next(r["position"] for r in rows if r["isPlayerClub"]))


def match_day(_):
    fixture = my_fixture()
    base = dict(selectedCount=len(S["selection"]), selectedNames=[player(pid)["name"] for pid in S["selection"]],
                squad=[squad_item(player(pid)) for pid in my_club()["squad"]], week=S["week"])
    if fixture is None:
        done = S["week"] in S["played"]
        return dict(base, hasFixture=False, message="This week's match has been played. Use Next Week to continue."
                    if done else "No fixture this week. The season is over.")
    home, away, opponent, venue = fixture
    return dict(base, hasFixture=True, competition=league_name(), stage=f"Week {S['week']}", venue=venue, stadium=home["stadium"],
                stadiumCapacity=home["capacity"], expectedAttendance=expected_attendance(home),
                ticketPrice=S["ticketPrice"] if venue == "Home" else 20, homeTeam=home["name"], awayTeam=away["name"],
                opponent=opponent["name"], message="")


def save_selection(p):
    ids = [str(i) for i in p.get("playerIds") or []]
    unknown = [i for i in ids if i not in my_club()["squad"]]
    if unknown:
        raise GameError("Those players are not in your squad.")
    if len(ids) > 11:
        raise GameError(f"Pick at most eleven players: {len(ids)} are ticked.")
    S["selection"] = ids
    return squad_response()


def auto_select_squad(_):
    auto_select()
    return squad_response()


def market(p):
    rows = [market_player(pid, l["kind"], l["price"]) for pid, l in S["listings"].items()]
    rows += [market_player(pid, "FreeAgent", 0) for pid in S["freeAgents"]]
    text = (p.get("searchText") or "").lower()
    rows = [r for r in rows if r["overall"] >= (p.get("ratingMin") or 0)
            and (not p.get("paymentMax") or r["askingPrice"] <= p["paymentMax"])
            and (p.get("positionFilter") in (None, "", "All") or r["positionCode"] == p["positionFilter"] or r["position"] == p["positionFilter"])
            and (p.get("playerType") in (None, "", "All") or r["listingType"] == p["playerType"])
            and (not text or text in r["name"].lower() or text in r["club"].lower())]
    rows.sort(key=lambda r: -r["overall"])
    offset, limit = p.get("offset") or 0, p.get("limit") or len(rows)
    f = finances()
    return dict(window="Open", budget=S["transferBudget"], spendingLimit=f["transferSpendingLimit"],
                wageBudgetWeekly=S["wageBudget"], totalCount=len(rows), page=offset // max(1, limit),
                pageSize=limit, players=rows[offset:offset + limit])


def join_club(p, fee, wage, years):
    if p["club"]:
        seller = club_of(p["club"])
        seller["squad"].remove(p["id"])
    if p["id"] in S["freeAgents"]:
        S["freeAgents"].remove(p["id"])
    S["listings"].pop(p["id"], None)
    my_club()["squad"].append(p["id"])
    p.update(club=S["clubId"], wage=wage, contractYears=years, transferListed=False, loanListed=False)
    S["balance"] -= fee
    S["transferBudget"] -= fee
    S["bought"] += fee


def transfer_bid(p):
    pl, listing = player(p.get("playerId")), S["listings"].get(str(p.get("playerId")))
    amount = int(p.get("amount") or 0)
    if listing is None or listing["kind"] != "Transfer":
        raise GameError(f"{pl['name']} is not for sale.")
    if amount > S["transferBudget"]:
        return dict(accepted=False, message=f"You cannot afford that. Your transfer budget is {symbol()}{S['transferBudget']:,}.", counterOffer=0)
    if amount < listing["price"] * 9 // 10:
        return dict(accepted=False, message=f"{club_of(pl['club'])['name']} reject the bid. They want {symbol()}{listing['price']:,}.",
                    counterOffer=listing["price"])
    S["pendingDeal"] = dict(playerId=pl["id"], fee=amount)
    return dict(accepted=True, playerId=pl["id"], agreedFee=amount,
                message=f"Bid accepted. Agree personal terms with {pl['name']}.")


def contract_terms(pl, wage, years):
    minimum = int(pl["wage"] * 0.9)
    if wage < minimum:
        return False, f"{pl['name']} wants at least {symbol()}{minimum:,} a week."
    if wage - pl["wage"] > S["wageBudget"] - weekly_wages():
        return False, "That wage is beyond your wage budget."
    if not 1 <= years <= 5:
        return False, "Offer a contract of one to five years."
    return True, f"{pl['name']} agrees to {symbol()}{wage:,} a week for {years} years."


def negotiate(p):
    deal = S["pendingDeal"]
    pl = player(p.get("playerId"))
    if not deal or deal["playerId"] != pl["id"]:
        raise GameError("Agree a fee with the club first.")
    ok, text = contract_terms(pl, int(p.get("wage") or 0), int(p.get("years") or 0))
    if ok:
        deal.update(wage=int(p["wage"]), years=int(p["years"]))
    return dict(accepted=ok, outcome="accepted" if ok else "rejected", message=text)


def finalize(p):
    deal = S["pendingDeal"]
    if not deal or deal["playerId"] != str(p.get("playerId")) or "wage" not in deal:
        raise GameError("Agree a fee and personal terms first.")
    pl = player(deal["playerId"])
    join_club(pl, deal["fee"], deal["wage"], deal["years"])
    S["pendingDeal"] = None
    message(f"{pl['name']} signs", f"{pl['name']} joins for {symbol()}{deal['fee']:,}.", "Transfer")
    return dict(success=True, message=f"{pl['name']} has signed for {my_club()['name']}.")


def loan_bid(p):
    pl = player(p.get("playerId"))
    if pl["club"] in (None, S["clubId"]):
        raise GameError(f"{pl['name']} cannot be loaned.")
    fee, share = int(p.get("loanFee") or 0), int(p.get("wageContribution") or 0)
    listing = S["listings"].get(pl["id"])
    asking = listing["price"] if listing and listing["kind"] == "Loan" else value_of(pl) // 5
    if fee < asking * 8 // 10 or share < 50:
        return dict(accepted=False, message=f"{club_of(pl['club'])['name']} want {symbol()}{asking:,} and at least half his wages paid.")
    if fee > S["transferBudget"]:
        return dict(accepted=False, message="You cannot afford that loan fee.")
    parent = pl["club"]
    join_club(pl, fee, pl["wage"] * share // 100, 1)
    pl["loanFrom"] = parent
    return dict(accepted=True, message=f"{pl['name']} joins on loan until the end of the season.")


def free_agent_offer(p):
    pl = player(p.get("playerId"))
    if pl["id"] not in S["freeAgents"]:
        raise GameError(f"{pl['name']} is not a free agent.")
    ok, text = contract_terms(pl, int(p.get("weeklyWage") or 0), int(p.get("years") or 0))
    if ok:
        join_club(pl, 0, int(p["weeklyWage"]), int(p["years"]))
    return dict(accepted=ok, success=ok, outcome="accepted" if ok else "rejected", message=text)


def own_player(p):
    pl = player(p.get("playerId"))
    if pl["club"] != S["clubId"]:
        raise GameError(f"{pl['name']} is not your player.")
    return pl


def list_player(p):
    pl = own_player(p)
    loan = p.get("listingType") == "loan"
    pl.update(transferListed=not loan, loanListed=loan, askingPrice=int(p.get("askingPrice") or value_of(pl)))
    text = f"{pl['name']} is listed for {'loan' if loan else 'sale'} at {symbol()}{pl['askingPrice']:,}."
    return dict(success=True, accepted=True, message=text)


def list_for_loan(p):
    return list_player(dict(p, listingType="loan"))


def unlist(p):
    pl = own_player(p)
    pl.update(transferListed=False, loanListed=False, askingPrice=0)
    for oid in [o for o, v in S["offers"].items() if v["playerId"] == pl["id"]]:
        del S["offers"][oid]
    return dict(success=True, message=f"{pl['name']} is no longer listed.")


def renew(p):
    pl = own_player(p)
    wage, years = int(p.get("wageOffer") or 0), int(p.get("contractYears") or 0)
    wanted = int(pl["wage"] * 1.1)
    if wage < wanted or not 1 <= years <= 5:
        return dict(accepted=False, message=f"{pl['name']} wants {symbol()}{wanted:,} a week for one to five years.")
    pl.update(wage=wage, contractYears=years)
    return dict(accepted=True, message=f"{pl['name']} signs a new {years} year deal.")


def respond_offer(p):
    offer = S["offers"].pop(str(p.get("offerId")), None)
    if offer is None:
        raise GameError("That offer is no longer open.")
    pl = player(offer["playerId"])
    for m in S["inbox"]:
        if m["metadata"].get("offer_id") == p.get("offerId"):
            m["actionRequired"] = False
    if not p.get("accept"):
        return dict(message=f"You turned down the offer for {pl['name']}.")
    buyer = club_of(offer["clubId"])
    my_club()["squad"].remove(pl["id"])
    if pl["id"] in S["selection"]:
        S["selection"].remove(pl["id"])
    buyer["squad"].append(pl["id"])
    pl.update(club=buyer["id"], transferListed=False, loanListed=False)
    S["balance"] += offer["fee"]
    if offer["loan"]:  # he comes back when the season ends
        pl["loanFrom"] = S["clubId"]
        return dict(message=f"{pl['name']} joins {buyer['name']} on loan until the end of the season for {symbol()}{offer['fee']:,}.")
    S["transferBudget"] += offer["fee"] // 2
    S["sold"] += offer["fee"]
    return dict(message=f"{pl['name']} joins {buyer['name']} for {symbol()}{offer['fee']:,}.")


def inbox_message(p):
    m = next((m for m in S["inbox"] if m["id"] == str(p.get("messageId"))), None)
    if m is None:
        raise GameError("No such message.")
    return m


def mark_read(p):
    inbox_message(p)["read"] = True
    return {"message": "Marked as read."}


def delete_message(p):
    S["inbox"].remove(inbox_message(p))
    return {"message": "Message deleted."}


def mark_all(_):
    for m in S["inbox"]:
        m["read"] = True
    return {"message": "All messages marked as read."}


def delete_all(_):
    S["inbox"].clear()
    return {"message": "All messages deleted."}


def set_tactics(p):
    t = S["tactics"]
    if p.get("formation") not in FORMATIONS:
        raise GameError("Unknown formation.")
    t.update(formationCode=p["formation"], mentalityCode=p.get("mentality", t["mentalityCode"]), styleCode=p.get("style", t["styleCode"]))
    for k in ("pressing", "passingDirectness", "tempo", "width", "defensiveLine", "offsideTrap", "counterAttack", "playOutFromBack"):
        if k in p:
            t[k] = p[k]
    return {"message": f"Tactics saved: {p['formation'][1:]} formation."}


def training(_):
    lv = S["levels"]
    return dict(teamFocus=S["teamFocus"].capitalize(), facilityLevel=lv["training"], medicalLevel=lv["medical"],
                scienceLevel=lv["sportsScience"], trainingGroundLevel=lv["trainingGround"], youthAcademyLevel=lv["youthAcademy"],
                youthRecruitmentLevel=lv["youthRecruitment"], youthScoutingLevel=lv["youthScouting"],
                facilityEffectSummary=f"Players improve about {lv['training'] * 4}% of weeks, more with an individual focus.",
                players=[dict(id=p["id"], name=p["name"], position=POSITIONS[p["pos"]], overall=p["overall"], age=p["age"],
                              potential=p["potential"], individualFocus=p["focus"] or "None", injured=p["injured"] > 0)
                         for p in map(player, my_club()["squad"])])


def team_training(p):
    S["teamFocus"] = p.get("focus") or "general"
    return {"message": f"Team training focus set to {S['teamFocus']}."}


def individual_training(p):
    pl = own_player(p)
    pl["focus"] = p.get("focus") or ""
    return {"message": f"{pl['name']} now trains on {pl['focus'] or 'nothing in particular'}."}


def all_training(p):
    for pid in my_club()["squad"]:
        player(pid)["focus"] = p.get("focus") or ""
    return {"message": "Individual focus set for the whole squad."}


def youth_team(_):
    return dict(academyLevel=S["levels"]["youthAcademy"], scoutingLevel=S["levels"]["youthScouting"],
                players=[dict(id=p["id"], name=p["name"], position=POSITIONS[p["pos"]], overall=p["overall"], potential=p["potential"],
                              age=p["age"], nationality=p["nationality"]) for p in map(player, S["youth"])])


def promote(p):
    pid = str(p.get("playerId"))
    if pid not in S["youth"]:
        return dict(success=False, message="That player is not in the youth team.")
    S["youth"].remove(pid)
    pl = player(pid)
    pl.update(club=S["clubId"], wage=1000, contractYears=3)
    my_club()["squad"].append(pid)
    return dict(success=True, message=f"{pl['name']} is promoted to the first team.")


def set_ticket_price(p):
    price = int(p.get("price") or 0)
    if not 1 <= price <= 500:
        raise GameError("The ticket price must be between 1 and 500.")
    S["ticketPrice"] = price
    return {"message": f"Ticket price set to {symbol()}{price}."}


def upgrade(p):
    kind = p.get("type")
    if kind == "stadiumCapacity":
        club, cost = my_club(), 2000 * 900
        target = min(60000, int(p.get("targetCapacity") or club["capacity"] + 2000))
        if club["capacity"] >= 60000 or S["balance"] < cost:
            raise GameError("The stadium cannot be expanded now.")
        club["capacity"], S["balance"] = target, S["balance"] - cost
        return {"message": f"Capacity expanded to {target:,} seats."}
    if kind not in FACILITIES:
        raise GameError(f"Unknown upgrade {kind}.")
    key, base = FACILITIES[kind]
    info = upgrade_info(key, base)
    if not info["canUpgrade"]:
        raise GameError("That upgrade is maxed out or unaffordable.")
    S["levels"][key] += 1
    S["balance"] -= info["cost"]
    return {"message": f"Upgraded to level {S['levels'][key]} for {symbol()}{info['cost']:,}."}


def set_allocation(p):
    pct = int(p.get("transferPercent") or 0)
    if not 0 <= pct <= 100:
        raise GameError("The allocation must be 0 to 100 per cent.")
    S["allocation"] = pct
    S["transferBudget"] = max(0, S["balance"]) * pct // 100
    S["wageBudget"] = int(weekly_wages() * (1 + (100 - pct) / 250))
    return {"message": "Budget allocation applied."}


def scouting(_):
    return dict(activeScouts=sum(1 for a in S["scouts"] if a["weeksRemaining"] > 0), maxScouts=1 + S["levels"]["youthScouting"],
                scoutingLevel=S["levels"]["youthScouting"],
                assignments=[dict(country=a["country"], tier=a["tier"], active=a["weeksRemaining"] > 0,
                                  weeksRemaining=a["weeksRemaining"]) for a in S["scouts"]])


def assign_scout(p):
    country, tier = p.get("country"), int(p.get("tier") or 1)
    if country not in COUNTRIES or not 1 <= tier <= len(COUNTRIES[country][1]):
        raise GameError("Unknown country or tier.")
    if scouting(None)["activeScouts"] >= 1 + S["levels"]["youthScouting"]:
        raise GameError("All your scouts are busy.")
    S["scouts"].append(dict(country=country, tier=tier, weeksRemaining=3))
    return {"message": f"A scout leaves for {country} tier {tier}. Expect a report in 3 weeks."}


def scout_reports(_):
    out = []
    for r in S["reports"]:
        p = player(r["id"])
        out.append(dict(name=p["name"], positionDisplay=POSITIONS[p["pos"]], age=p["age"], overall=p["overall"],
                        club=club_of(p["club"])["name"] if p["club"] else "Free agent", nationality=p["nationality"],
                        value=value_of(p), wage=p["wage"], scoutingNotes=r["notes"]))
    return {"players": out}


def season_records():
    """The squad, this season's top scorer, and the club's best so far for goals and appearances ([name, count]),
    kept when the holder leaves."""
    squad = [player(pid) for pid in my_club()["squad"]]
    best = S.setdefault("best", dict(goals=["", 0], apps=["", 0]))
    for key, total in (("goals", lambda p: p["careerGoals"] + p["goals"]), ("apps", lambda p: p["careerAppearances"] + p["appearances"])):
        p = max(squad, key=total)
        if total(p) >= best[key][1]:
            best[key] = [p["name"], total(p)]
    return squad, max(squad, key=lambda p: p["goals"]), best["goals"], best["apps"]


def club_hub(_):
    club = my_club()
    _, season_top, top, apps = season_records()
    finishes = [h["position"] for h in S["history"] if h["tier"] == 1] or [999]
    return dict(club=dict(name=club["name"], country=club["country"], stadium=club["stadium"], ticketPrice=S["ticketPrice"]),
                summary=dict(trophyCount=len(S["trophies"]), recordTopScorer=top[0], recordTopScorerGoals=top[1],
                             mostAppearancesPlayer=apps[0], mostAppearances=apps[1],
                             highestLeagueFinish=min(finishes), longestWinningStreak=S["streak"]["bestWin"],
                             longestUnbeatenStreak=S["streak"]["bestUnbeaten"], seasonTopScorer=season_top["name"],
                             seasonTopScorerGoals=season_top["goals"]))


def records(_):
    squad, season_top, top, apps = season_records()
    hub = club_hub(None)["summary"]
    res = S["results"]

    def margin(r):
        return (r["hg"] - r["ag"]) if r["mineHome"] else (r["ag"] - r["hg"])

    def show(r):
        return f"{r['home']} {r['hg']} - {r['ag']} {r['away']} ({r['season']})" if r else "None yet"

    wins = [r for r in res if margin(r) > 0]
    best = lambda rows, key: max(rows, key=key) if rows else None
    assists = max(squad, key=lambda p: p["assists"])
    sheets = max(squad, key=lambda p: p["cleanSheets"])
    hist = S["history"]
    return dict(highestLeagueFinish=hub["highestLeagueFinish"] if hub["highestLeagueFinish"] < 999 else 0,
                mostPoints=max((h["points"] for h in hist), default=0), mostGoalsScored=max((h["goalsFor"] for h in hist), default=0),
                bestGoalDifference=max((h["goalDifference"] for h in hist), default=0),
                biggestWin=show(best(wins, margin)), biggestHomeWin=show(best([r for r in wins if r["mineHome"]], margin)),
                biggestAwayWin=show(best([r for r in wins if not r["mineHome"]], margin)),
                biggestDefeat=show(best([r for r in res if margin(r) < 0], lambda r: -margin(r))),
                highestScoringMatch=show(best(res, lambda r: r["hg"] + r["ag"])),
                longestWinningStreak=hub["longestWinningStreak"], longestUnbeatenStreak=hub["longestUnbeatenStreak"],
                totalTrophies=len(S["trophies"]), topScorer=top[0], topScorerGoals=hub["recordTopScorerGoals"],
                mostAppearancesPlayer=apps[0], mostAppearances=hub["mostAppearances"], seasonTopScorer=season_top["name"],
                seasonTopScorerGoals=season_top["goals"], seasonMostAssistsPlayer=assists["name"], seasonMostAssists=assists["assists"],
                seasonMostCleanSheetsPlayer=sheets["name"], seasonMostCleanSheets=sheets["cleanSheets"],
                seasonHighestAttendance=S["highestAttendance"])


def settings(_):
    game = dict(hasActiveGame=False)
    if S is not None:
        game = dict(hasActiveGame=True, clubName=my_club()["name"], country=S["country"], season=S["season"],
                    leagueTier=my_club()["tier"], weekNumber=S["week"])
    return dict(game=game, app=dict(build="Backend stand-in"))


def forced_score(p):
    home, away = int(p.get("homeGoals", -1)), int(p.get("awayGoals", -1))
    if home < 0 or away < 0:
        raise GameError("Goals cannot be negative.")
    S["forced"] = dict(homeGoals=home, awayGoals=away)
    return {"message": f"Your next match will end {home} - {away}."}


def clear_forced(_):
    S["forced"] = None
    return {"message": "Forced score cleared. Matches play out normally."}


def needs(fn, saves):
    def run(payload):
        need_career()
        result = fn(payload)
        if saves:
            save()  # the game saves itself as you play
        return result
    return run


ACTIONS = {
    "bootstrap": bootstrap, "login": sign_in, "register": sign_in, "getSettings": settings,
    "getDataPacks": lambda _: {"packs": [dict(id="classic", name="Classic leagues", description="Five countries, two divisions each.",
                                              leagues=10, countries=len(COUNTRIES), coverage="Generated squads", builtin=True)],
                               "userPackFolder": os.path.join(SAVE_DIR, "packs")},
    "getCountries": countries, "getClubs": clubs_of_country, "takeOverClub": take_over, "createClub": create_club,
    "loadCurrentGame": lambda _: load(),
}
ACTIONS.update({name: needs(fn, not name.startswith("get")) for name, fn in {
    "getDashboard": lambda _: dashboard(), "advanceWeek": lambda _: advance_week(), "triggerSeasonEnd": lambda _: season_end(),
    "getSeasonSummary": lambda _: season_end(), "startNewSeason": lambda _: start_new_season(),
    "saveGame": save_game,
    "getInbox": lambda _: {"messages": S["inbox"]}, "markInboxMessageRead": mark_read, "deleteInboxMessage": delete_message,
    "markAllInboxRead": mark_all, "deleteAllInboxMessages": delete_all, "respondToTransferOffer": respond_offer,
    "getSquad": lambda _: squad_response(), "saveSquadSelection": save_selection, "autoSelectSquad": auto_select_squad,
    "getTactics": lambda _: S["tactics"], "setTactics": set_tactics,
    "getTrainingOverview": training, "setTeamTraining": team_training, "setIndividualTraining": individual_training,
    "setAllIndividualTraining": all_training, "getYouthTeam": youth_team, "promoteYouthPlayer": promote,
    "offerContractRenewal": renew, "listPlayerForSale": list_player, "listPlayerForLoan": list_for_loan, "removePlayerListing": unlist,
    "getMatchDay": match_day, "playFirstHalf": lambda _: play_first_half(), "playSecondHalf": play_second_half,
    "getLeagueTable": league_table, "setForcedScore": forced_score, "clearForcedScore": clear_forced,
    "getTransferMarket": market, "getPlayerDetail": lambda p: player_detail(player(p.get("id"))),
    "submitTransferBid": transfer_bid, "negotiateContract": negotiate, "finalizeTransfer": finalize, "submitLoanBid": loan_bid,
    "getFreeAgents": lambda _: {"players": [dict(id=pid, name=player(pid)["name"], position=POSITIONS[player(pid)["pos"]],
                                                 overall=player(pid)["overall"], age=player(pid)["age"],
                                                 desiredWage=int(player(pid)["wage"] * 1.1), minimumWage=int(player(pid)["wage"] * 0.9))
                                            for pid in S["freeAgents"]]},
    "offerFreeAgentContract": free_agent_offer,
    "getScoutingNetwork": scouting, "getScoutReports": scout_reports, "assignScout": assign_scout,
    "getClubHub": club_hub, "getInfrastructure": lambda _: infrastructure(), "setTicketPrice": set_ticket_price,
    "upgradeInfrastructure": upgrade, "getFinances": lambda _: finances(), "setBudgetAllocation": set_allocation,
    "getTrophies": lambda _: {"items": S["trophies"]}, "getClubRecords": records,
    "getBoardObjectives": lambda _: {"objectives": objectives()},
}.items()})


def handle(line):
    request = json.loads(line)
    rid = request.get("request_id")
    action = ACTIONS.get(request.get("action"))
    if action is None:
        return {"ok": False, "error": f"Unknown action: {request.get('action')}", "requestId": rid}
    try:
        return {"ok": True, "data": action(request.get("payload") or {}), "requestId": rid}
    except (GameError, ValueError, TypeError) as e:
        return {"ok": False, "error": str(e), "requestId": rid}


def main():
    print("backend stand-in ready", flush=True)
    for line in sys.stdin:
        if line.strip():
            print(json.dumps(handle(line)), flush=True)


if __name__ == "__main__":
    main()

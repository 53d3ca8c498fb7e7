#!/usr/bin/env bash
# XRPC360's tests: builds, then runs each case through start.sh as a user starts the program, under
# Xvfb and trayer, with a HOME of its own and the console stand-in from stubs/. Prints
# "N passed, N failed" last and exits non-zero on a failure.
set -u
cd "$(dirname "$0")/.."
dotnet build -nologo -v q || exit 1
work=$(mktemp -d)
export XDG_RUNTIME_DIR=$work DISPLAY=:57 XBOX_CONSOLE=127.0.0.1:7310 DBOX_API=http://127.0.0.1:7311/api/
declare -A pid
passed=0
failed=0
trap 'for p in "${pid[@]}"; do kill -- -$p 2>/dev/null; done; rm -rf "$work"' EXIT

# run NAME ANSWER COMMAND...: starts COMMAND in a session of its own, ANSWER as its input, its output in $work/NAME
run()
{
    local name=$1 answer=$2
    shift 2
    : > "$work/$name" # now, so that no wait reads the last run's output
    setsid "$@" < <(printf %s "$answer") > "$work/$name" 2>&1 &
    pid[$name]=$!
}

stop()
{
    kill -- -${pid[$1]} 2>/dev/null
    wait ${pid[$1]} 2>/dev/null
}

# wait_for NAME TEXT [LINES] [SECONDS]: waits up to SECONDS (30) for TEXT in NAME's output past its first LINES lines
wait_for()
{
    for i in $(seq $(( ${4:-30} * 5 )))
    do
        tail -n +$(( ${3:-0} + 1 )) "$work/$1" | grep -qF -- "$2" && return 0
        sleep 0.2
    done
    echo "no '$2' in:" && tail -n 5 "$work/$1"
    return 1
}

lines()
{
    wc -l < "$work/$1"
}

check()
{
    if "${@:2}"
    then
        passed=$(( passed + 1 )) && echo "ok: $1"
    else
        failed=$(( failed + 1 )) && echo "FAILED: $1" && tail -n 5 "$work/app" && values
    fi
}

run xvfb "" Xvfb :57 -screen 0 1024x768x24
for i in $(seq 50); do xdotool getdisplaygeometry > /dev/null 2>&1 && break; sleep 0.2; done
run trayer "" trayer --edge top --align right

values()
{
    cat "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml" 2>/dev/null | tr '\n' ' '
}

# Waits for the program's second failed attempt to connect, 5 s after its first
tries_twice()
{
    wait_for app "ConnectXenon: Failed to connect to console." && wait_for app "ConnectXenon: Failed to connect to console." $(lines app)
}

# launch ANSWER: starts the program, answers the prompt if it asks, and stops it after its second
# attempt to connect, 5 s on, when Mono has written the registry
launch()
{
    run app "$1" ./start.sh
    tries_twice
    local started=$?
    stop app
    return $started
}

asks()
{
    grep -qF "XRPC360 message" "$work/app"
}

first_launch_yes()
{
    export HOME=$work/yes
    launch y && values | grep -qF ">$PWD/bin/XRPC360.exe</value>" && launch "" && ! asks
}

first_launch_no_answer_then_no()
{
    export HOME=$work/no
    launch "" && asks && ! values | grep -qF XRPC360 && launch n && asks && values | grep -qF '<value name="XRPC360" type="string"/>'
}

check "first launch: y stores the exe's path under Run and the next launch does not ask" first_launch_yes
check "first launch: no answer stores nothing and the next launch asks again; n stores an empty value" first_launch_no_answer_then_no

# The console and the presence, through one run of the program with the answer stored above
console_down_then_up()
{
    run app "" ./start.sh
    tries_twice && run console "" mono bin/XboxConsole.exe Jasper 4D5307E6 && wait_for app "Valid TID: 4D5307E6"
}

running()
{
    pgrep -s ${pid[app]} -f XRPC360.exe > /dev/null
}

halo='"details":"Halo 3","assets":{"large_image":"http://download.xbox.com/content/images/66acd000-77fe-1000-9115-d8024d5307e6/1033/tile.png","large_text":"Halo 3"'

# switch NAME ID: the console drops and is back, as NAME running ID, before the next attempt
switch()
{
    local from=$(lines app)
    stop console
    wait_for app "Probably disconnected?" $from && run console "" mono bin/XboxConsole.exe $1 $2
}

# off_until_failed NAME ID: the console stays off until an attempt fails, then comes back as NAME running ID
off_until_failed()
{
    local from=$(lines app)
    stop console
    wait_for app "ConnectXenon: Failed to connect to console." $from && wait_for app "Discord: presence cleared" $from &&
        run console "" mono bin/XboxConsole.exe $1 $2
}

check "the console: down, the program keeps trying; up, it reads the title id" console_down_then_up
check "presence: a listed console with a known title gives every field" wait_for app 'Discord: presence {"state":"on a Jasper Xbox 360",'"$halo"',"small_image":"jasper","small_text":"Jasper"}'
switch xenon 4D5307E6
check "presence: a console name outside the list (case-sensitive) gives no small image" wait_for app 'Discord: presence {"state":"on a xenon Xbox 360",'"$halo}"
check "drop: the console back before the next attempt, the program runs on" running
switch Winchester 4D5307E6
check "presence: Winchester's small text" wait_for app 'Discord: presence {"state":"on a Winchester Xbox 360",'"$halo"',"small_image":"winchester","small_text":"How did we get here..."}'
from=$(lines app)
off_until_failed Jasper 12345678
check "drop: the console back after a failed attempt, a new handshake" wait_for app "Discord: handshake" $from
check "presence: an unknown title gives details None and no assets" wait_for app 'Discord: presence {"state":"on a Jasper Xbox 360","details":"None","type"'

# The dbox stand-in stopped until the lookup times out, after HttpClient's 100 s
dbox_times_out()
{
    pkill -STOP -s ${pid[app]} -f Dbox.exe
    wait_for app "SendDboxRequest: Request error: The operation was canceled." $(lines app) 110
    local result=$?
    pkill -CONT -s ${pid[app]} -f Dbox.exe
    [ $result = 0 ] && wait_for app "Valid TID" $(lines app)
}

check "dbox: a lookup that times out gives no title, and the program runs on" dbox_times_out

# Right-clicks the icon at the top right and clicks Exit, below it to the left, until the program ends
tray_exit()
{
    running || return 1
    for i in $(seq 30)
    do
        running || return 0
        xdotool mousemove 1011 14 click 3 sleep 0.5 mousemove 950 27 click 1 sleep 0.5
    done
    return 1
}

check "the tray: Exit ends the program" tray_exit
echo "$passed passed, $failed failed"
[ $failed = 0 ]

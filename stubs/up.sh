# Brings up the stand-ins for what this machine lacks (source it; `stubs_down` stops them):
#   reader   pcscd with vsmartcard-vpcd's "Virtual PCD" readers   (the PC/SC USB reader)
#   card     stubs/token/card.py in reader 0, when STUBS_CARD=1   (the token's chip and its ATR)
#   token    a SoftHSM2 token behind `p11-kit server`, reached by the client as
#            C:\Windows\System32\akisp11.dll -> p11-kit-client.so  (the Akis PKCS#11 middleware)
#   server   stubs/server/server.py on localhost:1988             (sign API, presence WebSocket, depot)
STUBS_DIR=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export STUBS_RUN=${STUBS_RUN:-/tmp/remotesign-stubs}
export TOKEN_LABEL=MaliMuhur TOKEN_PIN=123456 TOKEN_SO_PIN=12345678 TOKEN_VKN=1234567890
STUBS_PIDS=()

stubs_down() {
    if [ ${#STUBS_PIDS[@]} -gt 0 ]; then
        kill "${STUBS_PIDS[@]}" 2>/dev/null
        wait "${STUBS_PIDS[@]}" 2>/dev/null || true
    fi
    STUBS_PIDS=()
}

rm -rf "$STUBS_RUN" && mkdir -p "$STUBS_RUN/tokens" "$STUBS_RUN/lib"

# reader
if ! pgrep -x pcscd >/dev/null; then
    pcscd --foreground >"$STUBS_RUN/pcscd.log" 2>&1 &
    STUBS_PIDS+=($!)
fi

# token: key and certificate made here, user PIN $TOKEN_PIN
export SOFTHSM2_CONF=$STUBS_RUN/softhsm2.conf
printf 'directories.tokendir = %s/tokens\nobjectstore.backend = file\n' "$STUBS_RUN" >"$SOFTHSM2_CONF"
softhsm2-util --init-token --free --label "$TOKEN_LABEL" --so-pin "$TOKEN_SO_PIN" --pin "$TOKEN_PIN" >/dev/null
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$STUBS_RUN/key.pem" -out "$STUBS_RUN/cert.pem" -days 365 \
    -subj "/C=TR/O=Test Ticaret A.S./serialNumber=$TOKEN_VKN/CN=TEST MALI MUHUR" \
    -addext "keyUsage=critical,digitalSignature" 2>/dev/null
openssl x509 -in "$STUBS_RUN/cert.pem" -outform der -out "$STUBS_RUN/cert.der"
softhsm2-util --import "$STUBS_RUN/key.pem" --token "$TOKEN_LABEL" --id 01 --label "Mali Muhur" --pin "$TOKEN_PIN" >/dev/null
pkcs11-tool --module /usr/lib/softhsm/libsofthsm2.so --token-label "$TOKEN_LABEL" --login --pin "$TOKEN_PIN" \
    --write-object "$STUBS_RUN/cert.der" --type cert --id 01 --label "Mali Muhur" >/dev/null
p11-kit server -f -n "$STUBS_RUN/p11kit.sock" --provider /usr/lib/softhsm/libsofthsm2.so "pkcs11:token=$TOKEN_LABEL" \
    >"$STUBS_RUN/p11kit.log" 2>&1 &
STUBS_PIDS+=($!)
export P11_KIT_SERVER_ADDRESS=unix:path=$STUBS_RUN/p11kit.sock
ln -s "$(ls /usr/lib/*/pkcs11/p11-kit-client.so | head -n 1)" "$STUBS_RUN/lib/C:\\Windows\\System32\\akisp11.dll"
ln -s "$(ls /usr/lib/*/libdl.so.2 /lib/*/libdl.so.2 2>/dev/null | head -n 1)" "$STUBS_RUN/lib/libdl.so"
export LD_LIBRARY_PATH=$STUBS_RUN/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

# server
python3 "$STUBS_DIR/server/server.py" --out "$STUBS_RUN/signed" >"$STUBS_RUN/server.log" 2>&1 &
STUBS_PIDS+=($!)

# card
if [ "${STUBS_CARD:-0}" = 1 ]; then
    python3 "$STUBS_DIR/token/card.py" >"$STUBS_RUN/card.log" 2>&1 &
    STUBS_PIDS+=($!)
    echo $! >"$STUBS_RUN/card.pid"
fi

for _ in $(seq 50); do
    [ -S /run/pcscd/pcscd.comm ] && [ -S "$STUBS_RUN/p11kit.sock" ] && grep -q "server stand-in" "$STUBS_RUN/server.log" && break
    sleep 0.2
done

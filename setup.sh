#!/bin/bash
# Installs what the project needs (run as root) and starts the SFTP server: sshd on 127.0.0.1
# port 2222 with its own config, for the local user zreport with the password zreport.
set -e
if ! command -v mono >/dev/null || ! [ -x /usr/sbin/sshd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete openssh-server
fi
id zreport >/dev/null 2>&1 || useradd -m -s /bin/bash zreport
echo zreport:zreport | chpasswd
install -d -o zreport -g zreport /home/zreport/upload
dir=/tmp/zreport-sshd
if ! [ -f $dir/sshd.pid ] || ! kill -0 "$(cat $dir/sshd.pid)" 2>/dev/null; then
    mkdir -p $dir /run/sshd
    [ -f $dir/host_key ] || ssh-keygen -q -t ed25519 -N '' -f $dir/host_key
    cat > $dir/sshd_config <<CONFIG
ListenAddress 127.0.0.1
Port 2222
HostKey $dir/host_key
PidFile $dir/sshd.pid
PasswordAuthentication yes
UsePAM no
Subsystem sftp internal-sftp
CONFIG
    /usr/sbin/sshd -f $dir/sshd_config
fi

#!/usr/bin/env bash
# Makes the test images in folder $1: a raw disk with an NTFS, a FAT32 and a FAT16 partition
# and a FAT16 logical partition in an extended one, each holding DIR1/INNER.TXT, ONE.TXT (one
# cluster), MULTI.BIN (several clusters) and the deleted DEL.TXT. The FAT volumes also hold
# DIR1/AFTER.TXT after the read-only INNER.TXT, "crème ÿ.txt", the deleted GONE.BIN (several
# clusters), BIG with F101.TXT to F250.TXT (several clusters of entries) and R101.TXT to
# R230.TXT in the root (more than one cluster of entries). NTFS also holds RES.TXT (600 bytes,
# kept in its record), SPARSE.BIN (a cluster, a three-cluster hole, 3000 bytes) and MANY with
# G101.TXT to G500.TXT, whose records lie in later pieces of a fragmented $MFT, and
# ZTOP/ALEVEL/BLEVEL/CLEVEL/LEAF.TXT, each recorded before its parent; then fixed.vhd, dynamic.vhd,
# truncated.vhd (the first 512 bytes of dynamic.vhd: its footer's copy and no more),
# wiped.vhd (fixed, partition table cleared), wiped-dynamic.vhd, linuxfirst.vhd
# (fixed, the first partition typed Linux), differencing.vhd (a fixed image whose footer says
# differencing) and notvhd.bin. Each file system's files are left in $1/files/NTFS, FAT32 and
# FAT16 for comparison. unaligned.vhd, big.vhd and folders*.vhd are described where they are
# made.
set -euo pipefail
export LC_ALL=C.UTF-8
out=$1
mkdir -p "$out/mnt"
cd "$out"
files() { # name cluster-size
  mkdir -p "files/$1"
  for f in INNER.TXT:$(( $2 / 2 )) ONE.TXT:$(( $2 - 100 )) MULTI.BIN:$(( $2 * 2 + 1000 )) DEL.TXT:$(( $2 - 10 )); do
    head -c "${f#*:}" /dev/urandom > "files/$1/${f%%:*}"
  done
}
files NTFS 4096; files FAT32 512; files FAT16 4096
fatfiles() { # name cluster-size: the FAT volumes' further files
  local d=files/$1
  mkdir -p "$d/BIG" "$d/ROOT"
  head -c 100 /dev/urandom > "$d/AFTER.TXT"
  head -c 100 /dev/urandom > "$d/crème ÿ.txt"
  head -c $(( $2 * 2 + 1000 )) /dev/urandom > "$d/GONE.BIN"
  for i in $(seq 101 250); do echo "$i" > "$d/BIG/F$i.TXT"; done
  for i in $(seq 101 230); do echo "$i" > "$d/ROOT/R$i.TXT"; done
}
fatfiles FAT32 512; fatfiles FAT16 4096
head -c 600 /dev/urandom > files/NTFS/RES.TXT
(head -c 4096 /dev/urandom; head -c 12288 /dev/zero; head -c 3000 /dev/urandom) > files/NTFS/SPARSE.BIN
# start and size in sectors
NTFS=(2048 40960) FAT32=(43008 81920) FAT16=(124928 32768) EXT=(157696 16384) LOGICAL=(159744 14336)
disk=disk.raw
rm -f "$disk"; truncate -s $(( (EXT[0] + EXT[1]) * 512 )) "$disk"
sfdisk -q "$disk" <<TABLE
label: dos
start=${NTFS[0]}, size=${NTFS[1]}, type=7
start=${FAT32[0]}, size=${FAT32[1]}, type=b
start=${FAT16[0]}, size=${FAT16[1]}, type=6
start=${EXT[0]}, size=${EXT[1]}, type=5
start=${LOGICAL[0]}, size=${LOGICAL[1]}, type=6
TABLE

put() { dd if="$1" of="$disk" bs=512 seek="$2" conv=notrunc status=none; }
oem() { printf 'MSDOS5.0' | dd of="$1" bs=1 seek=3 conv=notrunc status=none; }

fat() { # type sectors-per-cluster start size
  local d=files/FAT$1
  rm -f fat.img; truncate -s $(( $4 * 512 )) fat.img
  mkfs.fat -F "$1" -s "$2" -h "$3" -n VHDTEST fat.img >/dev/null
  oem fat.img
  export MTOOLS_SKIP_CHECK=1
  mmd -i fat.img ::DIR1 ::BIG
  mcopy -i fat.img $d/INNER.TXT ::DIR1/INNER.TXT
  mattrib -i fat.img +r ::DIR1/INNER.TXT
  mcopy -i fat.img $d/AFTER.TXT ::DIR1/AFTER.TXT
  mcopy -i fat.img $d/ONE.TXT $d/MULTI.BIN $d/DEL.TXT $d/GONE.BIN "$d/crème ÿ.txt" ::
  mcopy -i fat.img $d/BIG/* ::BIG/
  mcopy -i fat.img $d/ROOT/* ::
  mdel -i fat.img ::DEL.TXT ::GONE.BIN
  put fat.img "$3"
}
fat 32 1 "${FAT32[@]}"
fat 16 8 "${FAT16[@]}"
fat 16 2 "${LOGICAL[@]}"

rm -f ntfs.img; truncate -s $(( NTFS[1] * 512 )) ntfs.img
mkntfs -q -F -f -c 4096 -p "${NTFS[0]}" ntfs.img >/dev/null 2>&1
# ZTOP/ALEVEL/BLEVEL/CLEVEL/LEAF.TXT: each gets a lower record than its parent, as ntfs-3g takes
# the lowest free record at each mount, so a scan meets it before its parent.
ntfs-3g ntfs.img mnt
for i in 1 2 3 4; do echo "$i" > mnt/X$i; done
mkdir mnt/ZTOP
umount mnt
for p in ZTOP/ALEVEL:X4 ZTOP/ALEVEL/BLEVEL:X3 ZTOP/ALEVEL/BLEVEL/CLEVEL:X2; do
  ntfs-3g ntfs.img mnt; rm mnt/${p#*:}; mkdir mnt/${p%%:*}; umount mnt
done
ntfs-3g ntfs.img mnt
rm mnt/X1
echo leaf > mnt/ZTOP/ALEVEL/BLEVEL/CLEVEL/LEAF.TXT
mkdir mnt/DIR1
cp files/NTFS/INNER.TXT mnt/DIR1/
cp files/NTFS/ONE.TXT files/NTFS/MULTI.BIN files/NTFS/DEL.TXT files/NTFS/RES.TXT mnt/
cp --sparse=always files/NTFS/SPARSE.BIN mnt/
# The $MFT is fragmented: with the volume nearly full, FILLER's files take the clusters after
# it, so the records of MANY's files go to other places.
head -c $(( $(df -B1 --output=avail mnt | tail -1) - 1500000 )) /dev/zero > mnt/FULL.BIN
mkdir mnt/FILLER mnt/MANY
for i in $(seq 1 40); do head -c 8192 /dev/urandom > mnt/FILLER/H$i.BIN; done
rm mnt/FULL.BIN
for i in $(seq 101 500); do echo "$i" > mnt/MANY/G$i.TXT; done
umount mnt
# DEL.TXT is deleted by clearing the in-use bit of its MFT record (flags at 0x16).
inode=$(ntfsinfo -F /DEL.TXT ntfs.img | awk '/^Dumping Inode/ {print $3; exit}')
mft=$(od -An -tu8 -j48 -N8 ntfs.img | tr -d ' ')
[ -n "$inode" ]
flags=$(( mft * 4096 + inode * 1024 + 0x16 ))
printf '\x00' | dd of=ntfs.img bs=1 seek=$flags conv=notrunc status=none
put ntfs.img "${NTFS[0]}"
rm -f fat.img ntfs.img

qemu-img convert -f raw -O vpc -o subformat=fixed "$disk" fixed.vhd
qemu-img convert -f raw -O vpc -o subformat=dynamic "$disk" dynamic.vhd
head -c 512 dynamic.vhd > truncated.vhd
cp fixed.vhd wiped.vhd
dd if=/dev/zero of=wiped.vhd bs=1 seek=446 count=64 conv=notrunc status=none
# wiped-dynamic.vhd: dynamic.vhd with its partition table cleared, in the disk's first sector,
# which lies after the sector bitmap of the block that BAT[0] gives.
cp dynamic.vhd wiped-dynamic.vhd
bat=$(od -An -tu8 --endian=big -j $(( 512 + 16 )) -N8 dynamic.vhd | tr -d ' ')
block=$(od -An -tu4 --endian=big -j "$bat" -N4 dynamic.vhd | tr -d ' ')
dd if=/dev/zero of=wiped-dynamic.vhd bs=1 seek=$(( block * 512 + 512 + 446 )) count=64 conv=notrunc status=none
cp fixed.vhd linuxfirst.vhd
printf '\x83' | dd of=linuxfirst.vhd bs=1 seek=450 conv=notrunc status=none
cp fixed.vhd differencing.vhd
size=$(stat -c %s differencing.vhd)
printf '\x00\x00\x00\x04' | dd of=differencing.vhd bs=1 seek=$(( size - 512 + 60 )) conv=notrunc status=none
head -c 65536 /dev/urandom > notvhd.bin
rm -f "$disk"

# unaligned.vhd: dynamic, one FAT32 partition at 2048 with no volume label and 2-sector
# clusters starting at odd sectors, so that a cluster crosses each 2 MB block end. It holds
# DIR1/INNER.TXT, SMALL.TXT (one cluster, across the first block end), TAIL.BIN (its last part
# across the second), TAIL2.BIN (its last part in the cluster across the third, before that
# block's end) and FRAG.BIN, whose last part lies apart from the clusters before it.
d=files/UNALIGNED
mkdir -p $d
rm -f fat.img; truncate -s $(( 143360 * 512 )) fat.img
mkfs.fat -F 32 -s 2 -R 33 -a -h 2048 fat.img >/dev/null
oem fat.img
data=$(( 2048 + 33 + 2 * $(od -An -tu4 -j36 -N4 fat.img | tr -d ' ') ))
cluster() { echo $(( ($1 - 1 - data) / 2 + 2 )); } # the cluster that crosses sector $1
head -c 500 /dev/urandom > $d/INNER.TXT
head -c $(( ($(cluster 4096) - 5) * 1024 )) /dev/urandom > $d/PAD.BIN
head -c 1000 /dev/urandom > $d/SMALL.TXT
head -c $(( ($(cluster 8192) - $(cluster 4096) - 1) * 1024 + 900 )) /dev/urandom > $d/TAIL.BIN
head -c $(( ($(cluster 12288) - $(cluster 8192) - 2) * 1024 )) /dev/urandom > $d/PAD2.BIN
head -c $(( 1024 + 400 )) /dev/urandom > $d/TAIL2.BIN
head -c 3072 /dev/urandom > $d/HOLE.BIN
head -c 100 /dev/urandom > $d/AFTER.BIN
head -c 3172 /dev/urandom > $d/FRAG.BIN
mmd -i fat.img ::DIR1
mcopy -i fat.img $d/INNER.TXT ::DIR1/INNER.TXT
mcopy -i fat.img $d/PAD.BIN $d/SMALL.TXT $d/TAIL.BIN $d/PAD2.BIN $d/TAIL2.BIN $d/HOLE.BIN $d/AFTER.BIN ::
mdel -i fat.img ::HOLE.BIN
# with the FSInfo hint of the next free cluster unknown, FRAG.BIN first fills HOLE.BIN's place
printf '\xff\xff\xff\xff' | dd of=fat.img bs=1 seek=$(( 512 + 492 )) conv=notrunc status=none
mcopy -i fat.img $d/FRAG.BIN ::
truncate -s $(( (2048 + 143360) * 512 )) "$disk"
put fat.img 2048
rm -f fat.img
sfdisk -q "$disk" <<< 'start=2048, size=143360, type=b'
qemu-img convert -f raw -O vpc -o subformat=dynamic "$disk" unaligned.vhd
rm -f "$disk"

# big.vhd: fixed and sparse, a 4.5 GB FAT32 partition at 2048 whose folder FAR (150 files, two
# clusters) lies past 4 GB of its data, then an extended partition past 4 GB of the image with a
# FAT16 logical partition.
BIG=(2048 9437184) BIGEXT=(9439232 34816) BIGLOGICAL=(9441280 32768)
truncate -s $(( (BIGEXT[0] + BIGEXT[1]) * 512 )) "$disk"
sfdisk -q "$disk" <<TABLE
label: dos
start=${BIG[0]}, size=${BIG[1]}, type=b
start=${BIGEXT[0]}, size=${BIGEXT[1]}, type=5
start=${BIGLOGICAL[0]}, size=${BIGLOGICAL[1]}, type=6
TABLE
rm -f fat.img; truncate -s $(( BIG[1] * 512 )) fat.img
mkfs.fat -F 32 -s 8 -h ${BIG[0]} -n VHDTEST fat.img >/dev/null
oem fat.img
# the FSInfo hint of the next free cluster: 1100096, 4.5 GB into the data
printf '\x40\xc9\x10\x00' | dd of=fat.img bs=1 seek=$(( 512 + 492 )) conv=notrunc status=none
mkdir -p files/BIG/FAR
for i in $(seq 101 250); do echo "$i" > files/BIG/FAR/F$i.TXT; done
mmd -i fat.img ::FAR
mcopy -i fat.img files/BIG/FAR/* ::FAR/
dd if=fat.img of="$disk" bs=512 seek=${BIG[0]} conv=notrunc,sparse status=none
rm -f fat.img; truncate -s $(( BIGLOGICAL[1] * 512 )) fat.img
mkfs.fat -F 16 -h ${BIGLOGICAL[0]} -n VHDTEST fat.img >/dev/null
oem fat.img
put fat.img ${BIGLOGICAL[0]}
rm -f fat.img
qemu-img convert -f raw -O vpc -o subformat=fixed "$disk" big.vhd
rm -f "$disk"

# folders.vhd (fixed) and folders-dynamic.vhd: one FAT32 partition at 2048 holding P100 to P199,
# each with the folders D100 to D299.
rm -f fat.img; truncate -s $(( FAT32[1] * 512 )) fat.img
mkfs.fat -F 32 -s 1 -h 2048 -n VHDTEST fat.img >/dev/null
oem fat.img
for p in $(seq 100 199); do
  folders=(::P$p); for f in $(seq 100 299); do folders+=(::P$p/D$f); done
  mmd -i fat.img "${folders[@]}"
done
truncate -s $(( (2048 + FAT32[1]) * 512 )) "$disk"
sfdisk -q "$disk" <<< "start=2048, size=${FAT32[1]}, type=b"
put fat.img 2048
rm -f fat.img
qemu-img convert -f raw -O vpc -o subformat=fixed "$disk" folders.vhd
qemu-img convert -f raw -O vpc -o subformat=dynamic "$disk" folders-dynamic.vhd
rm -f "$disk"

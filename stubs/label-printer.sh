#!/usr/bin/env bash
# The label printer's stand-in: Debian's CUPS with a cups-pdf queue, LabelPrinter, as the default
# printer, so that each printed label lands as a page of a PDF in /var/spool/cups-pdf/labels. It also
# installs Mono and libgdiplus, which run the build. Runs again harmlessly; needs root.
set -e
pkgs="mono-devel libgdiplus cups printer-driver-cups-pdf"
dpkg -s $pkgs >/dev/null 2>&1 || { apt-get update; DEBIAN_FRONTEND=noninteractive apt-get install -y $pkgs; }
sed -i 's|^#* *Out .*|Out /var/spool/cups-pdf/labels|' /etc/cups/cups-pdf.conf
# lpstat -r exits 0 either way, so its words tell whether the scheduler answers yet
for i in $(seq 30); do lpstat -r | grep -q 'is running' && break; pgrep -x cupsd >/dev/null || cupsd; sleep 1; done
lpadmin -p LabelPrinter -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d LabelPrinter

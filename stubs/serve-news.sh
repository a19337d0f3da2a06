#!/bin/sh
# Stand-in for the product's update server and web site: builds the stand-in setup into stubs/news,
# then serves stubs/news on 127.0.0.1:8089 (UrlNews = http://127.0.0.1:8089/news.txt, UrlHome =
# http://127.0.0.1:8089/, UrlPurchase = http://127.0.0.1:8089/purchase.html).
cd "$(dirname "$0")" || exit 1
mcs -r:System.Windows.Forms -out:news/WellaRenSetup.exe setup/WellaRenSetup.cs || exit 1
exec python3 -m http.server --bind 127.0.0.1 8089 --directory news

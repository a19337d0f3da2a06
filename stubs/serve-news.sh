#!/bin/sh
# Stand-in for the product's update server: serves the news text and a setup file
# of stubs/news on 127.0.0.1:8089 (UrlNews = http://127.0.0.1:8089/news.txt).
cd "$(dirname "$0")" && exec python3 -m http.server --bind 127.0.0.1 8089 --directory news

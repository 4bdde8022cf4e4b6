#!/usr/bin/env python3
"""Stand-in for the weather site that DorleTra Weather reads (www.accuweather.com), which can't be had here.

Answers http://www.accuweather.com/us/<location>/city-weather-forecast.asp for the locations in
locations.txt beside this file, asked for through it as a proxy (http_proxy=http://127.0.0.1:PORT).
Usage: python3 server.py PORT
"""
import os
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer

PREFIX, SUFFIX = "/us/", "/city-weather-forecast.asp"


def read_locations():
    """location -> (two-digit icon code, temperature or '')"""
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "locations.txt")) as f:
        rows = [line.rstrip("\n").split(",") for line in f if line.strip() and not line.startswith("#")]
    return {location: (icon, temperature) for location, icon, temperature in rows}


class WeatherPage(BaseHTTPRequestHandler):
    def do_GET(self):
        path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        if not (path.startswith(PREFIX) and path.endswith(SUFFIX)):
            self.send_error(404)
            return
        lines = ["<html><body>"]
        weather = read_locations().get(path[len(PREFIX):-len(SUFFIX)])
        if weather:
            icon, temperature = weather
            lines.append('var adWeaIconCurr = "%s";' % icon)
            if temperature:
                lines.append('<div class="info"> <span class="cond">Forecast</span> '
                             '<strong class="temp">%s<span>&deg;</span></strong></div>' % temperature)
        lines.append("</body></html>")
        body = "\n".join(lines).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), WeatherPage).serve_forever()

taskkill /F /IM CALDARIA.exe

taskkill /F /IM SIXSTICKPRO.exe

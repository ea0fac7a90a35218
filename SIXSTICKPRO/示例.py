# 示例：启动 THIRDEXE\ProConvert.exe，把当前姿态以 "A6 横滚 俯仰 偏航 0 0 0" 发给它的 UDP 9801，每 50ms 一帧，共 10 秒
py_open_third_exe()
set_remote_start('127.0.0.1', 9801)
for i in range(200):
    send_frame('A6 ' + py_get_roll() + ' ' + py_get_pitch() + ' ' + py_get_yaw() + ' 0 0 0')
    sleep(50)

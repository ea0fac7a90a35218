namespace SIXSTICKPRO
{
    /// <summary>
    /// 调参：sixsticks_v2 各 set_*_value 对应的文本框、13 个滑块（ui_agent）、增益文件读写、方向反向
    /// </summary>
    public partial class Form1
    {
        /// <summary>文本框：名字、显示当前值、按回车或离开时写入</summary>
        List<(TextBox box, Func<float> value)> tuning = new List<(TextBox, Func<float>)>();
        TrackBar[] sliders = new TrackBar[13];
        CheckBox[] slider_reverse = new CheckBox[13];
        static readonly string[] slider_names = { "升降", "横滚", "俯仰", "偏航", "加速", "离心", "起落架", "悬架", "路感", "换挡", "发动机", "机炮", "总比例" };

        private void add_tuning_controls()
        {
            for (int i = 0; i < 9; i++)
            {
                // A per-iteration copy is needed because the for variable is shared. Capturing i
                // directly would make every box use 9.
                int index = i;
                add_box("增益" + i, () => v2.input_gen[index], text => v2.set_gen_value(index, text));
            }
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                add_box("PID" + i, () => v2.pid[index], text => v2.set_pid_value(index, text));
            }
            // This method group binds the v2 object that exists now, while the getter lambda reads
            // the v2 field on each call. If v2 is replaced, this box shows the new object but
            // writes to the old one.
            add_box("路面震动", () => v2.zhendong_rate_all, v2.set_zhendong_rate_value);
            add_box("路面震动原值", () => v2.zhendong_rate_raw_all, v2.set_zhendong_raw_rate_value);
            add_box("悬架弹性", () => v2.bracket_elasticity_all, v2.set_bracket_elasticity_all_value);
            add_box("悬架弹性原值", () => v2.bracket_elasticity_raw_all, v2.set_bracket_elasticity_raw_all_value);
            add_box("离心力", () => v2.centrifugal_force_all, v2.set_centrifugal_force_all_value);
            add_box("离心力原值", () => v2.centrifugal_force_raw_all, v2.set_centrifugal_force_raw_all_value);
            add_box("侧滑", () => v2.round_cehua_all, v2.set_barek_abs_all_value);
            add_box("侧滑原值", () => v2.round_cehua_raw_all, v2.set_barek_abs_raw_all_value);
            add_box("VR系数", () => v2.vr_offest, v2.set_barek_vr_offest_all_value);
            add_box("VR系数原值", () => v2.vr_offest_raw_all, v2.set_barek_vr_offest_raw_all_value);
            add_box("风速", () => v2.wind_speed_all, v2.set_wind_rate_rate_value);
            add_box("风速原值", () => v2.wind_speed_raw_all, v2.set_wind_raw_rate_rate_value);
            add_box("换挡", () => v2.car_gear_change_all, v2.set_car_gear_change_rate_rate_value);
            add_box("换挡原值", () => v2.car_gear_change_raw_all, v2.set_car_gear_change_raw_rate_rate_value);
            add_box("胎压", () => v2.uav_trye_perruse_all, v2.set_trye_perrsue_rate_rate_value);
            add_box("胎压原值", () => v2.uav_trye_perruse_raw_all, v2.set_trye_perrsue_raw_rate_rate_value);
            add_box("起落架", () => v2.gear_rate_all, text => v2.set_rate_all_value(ref v2.gear_rate_all, text));
            add_box("襟翼", () => v2.flap_rate_all, text => v2.set_rate_all_value(ref v2.flap_rate_all, text));
            add_box("反推", () => v2.reverse_rate_all, text => v2.set_rate_all_value(ref v2.reverse_rate_all, text));
            add_box("机炮", () => v2.fire_gun_rate_all, text => v2.set_rate_all_value(ref v2.fire_gun_rate_all, text));
            add_box("刹车", () => v2.brake_rate_all, text => v2.set_rate_all_value(ref v2.brake_rate_all, text));

            for (int i = 0; i < sliders.Length; i++)
            {
                // Maximum is set before Value in the initializer because TrackBar rejects a Value
                // above its Maximum. Slot 12 allows 0 to 200, the rest 0 to 2000.
                sliders[i] = new TrackBar { Maximum = i == 12 ? 200 : 2000, Value = ui.g_paramsArray[i].Value, TickStyle = TickStyle.None, Width = 150 };
                slider_reverse[i] = new CheckBox { Text = slider_names[i] + " 反向", AutoSize = true };
                // Handlers are attached only after the initial Value is set, so nothing fires
                // while later slots are still null. slider_changed reads all 13 slots.
                sliders[i].ValueChanged += slider_changed;
                slider_reverse[i].CheckedChanged += slider_changed;
                panelSliders.Controls.Add(sliders[i]);
                panelSliders.Controls.Add(slider_reverse[i]);
            }
        }

        private void add_box(string name, Func<float> value, Action<string> set)
        {
            TextBox box = new TextBox { Width = 60 };
            // Pressing Enter and then leaving the box calls set twice with the same raw, unparsed
            // text.
            box.Leave += (s, e) => set(box.Text);
            box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) set(box.Text); };
            panelTuning.Controls.Add(new Label { Text = name, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            panelTuning.Controls.Add(box);
            tuning.Add((box, value));
        }

        private void show_tuning_values()
        {
            foreach (var (box, value) in tuning)
            {
                box.Text = value().ToString();
            }
        }

        private void slider_changed(object sender, EventArgs e)
        {
            // One change resends all 13 values and reverse flags, then every box is read again.
            for (int i = 0; i < sliders.Length; i++)
            {
                ui.g_paramsArray[i].Value = sliders[i].Value;
                ui.g_paramsArray[i].ReverseFlag = slider_reverse[i].Checked;
            }
            v2.set_public_ui_Agent(ui);
            show_tuning_values();
        }

        private void buttonLoadProfile_Click(object sender, EventArgs e)
        {
            v2.load_desk_info_file();
            show_tuning_values();
        }

        /// <summary>
        /// 保存为当前增益文件名（没有时用游戏名），并记为默认增益文件
        /// </summary>
        private void buttonSaveProfile_Click(object sender, EventArgs e)
        {
            string name = v2.cfg_file_name ?? v2.PID_FILE_NAME;
            v2.save_file(name);
            // The default name is changed before save_cfg_file so that the written file holds it.
            cfg.change_default_cfg_name(name);
            cfg.save_cfg_file();
        }

        private void checkRollReverse_CheckedChanged(object sender, EventArgs e)
        {
            // This handler does not forward toggles made while started is false.
            if (started) cfg.display_roll_is_reverse_set(checkRollReverse.Checked ? 1 : 0);
        }

        private void checkPitchReverse_CheckedChanged(object sender, EventArgs e)
        {
            if (started) cfg.display_pitch_is_reverse_set(checkPitchReverse.Checked ? 1 : 0);
        }

        private void checkYawReverse_CheckedChanged(object sender, EventArgs e)
        {
            if (started) cfg.display_yaw_is_reverse_set(checkYawReverse.Checked ? 1 : 0);
        }
    }
}

/*
 * Turns rectangles on the window into a playable keyboard that sounds notes through a MIDI output,
 * and can record and replay what was played. Touch and mouse handlers all lead into PianoKeyDown
 * and PianoKeyUp. These sound or silence the note, mark the key by swapping its Fill, and, while
 * recording, append timed PlayNote events to melodys. Playback walks melodys on a 50 ms timer,
 * comparing each event's offset with the tick count taken when play was pressed. startTime and
 * playPointer carry the recording and playback state between the buttons and the timer. An
 * instrument picked from the ribbon gallery or the list box is sent to the same output.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Media;
using System.Windows.Controls.Ribbon;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PianoTouch
{
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : RibbonWindow
    {
        /// <summary>
        /// Opened in Window_Loaded and closed in Window_Closed; every note and instrument change in
        /// the window goes through it.
        /// </summary>
        private MidiOut midiout = new MidiOut();
        /// <summary>
        /// Doubles as the pressed marker: a key counts as down exactly when its Fill is this very
        /// brush object.
        /// </summary>
        private Brush selectBrush = new SolidColorBrush(Colors.Azure);
        /// <summary>
        /// Maps each instrument's display name to the program number 0 to 127 passed to
        /// SetInstrument. The names are also the list box items, so text from the list or gallery
        /// must match a key exactly.
        /// </summary>
        private Dictionary<String, int> melodyColors
            = new Dictionary<String,int>();
        /// <summary>
        /// A Forms timer raises Tick on the UI thread, so timer_Tick never runs at the same time as
        /// the key or button handlers that share melodys and playPointer.
        /// </summary>
        private System.Windows.Forms.Timer timer
            = new System.Windows.Forms.Timer();
        /// <summary>
        /// Index in melodys of the next event to play; -1 means no playback is running.
        /// </summary>
        private int playPointer = -1;
        /// <summary>
        /// Tick count that recorded offsets are measured from; 0 means not recording, and the key
        /// handlers test it as the recording flag.
        /// </summary>
        private int startTime = 0;
        /// <summary>
        /// Tick count when playback began; each event's offset is added to it to find when the
        /// event is due.
        /// </summary>
        private int playStart = 0;
        /// <summary>
        /// Down and up events in the order they were recorded, so their offsets do not decrease
        /// within one recording.
        /// </summary>
        private List<PlayNote> melodys = new List<PlayNote>();

        public Window1()
        {
            InitializeComponent();

            melodyColors.Add("ピアノ", 0);
            melodyColors.Add("ブライトピアノ", 1);
            melodyColors.Add("エレクトリックグランドピアノ", 2);
            melodyColors.Add("ホンキートンクピアノ", 3);
            melodyColors.Add("エレクトリックピアノ", 4);
            melodyColors.Add("エレクトリックピアノ2", 5);
            melodyColors.Add("ハープシコード", 6);
            melodyColors.Add("クラビネット", 7);
            melodyColors.Add("チェレスタ", 8);
            melodyColors.Add("グロッケンシュピール", 9);
            melodyColors.Add("オルゴール", 10);
            melodyColors.Add("ヴィブラフォン", 11);
            melodyColors.Add("マリンバ", 12);
            melodyColors.Add("シロフォン", 13);
            melodyColors.Add("チューブラーベル", 14);
            melodyColors.Add("ダルシマー", 15);
            melodyColors.Add("ドローバーオルガン", 16);
            melodyColors.Add("パーカッシブオルガン", 17);
            melodyColors.Add("ロックオルガン", 18);
            melodyColors.Add("チャーチオルガン", 19);
            melodyColors.Add("リードオルガン", 20);
            melodyColors.Add("アコーディオン", 21);
            melodyColors.Add("ハーモニカ", 22);
            melodyColors.Add("タンゴアコーディオン", 23);
            melodyColors.Add("アコースティックギター（ナイロン弦）", 24);
            melodyColors.Add("アコースティックギター（スチール弦）", 25);
            melodyColors.Add("ジャズギター", 26);
            melodyColors.Add("クリーンギター", 27);
            melodyColors.Add("ミュートギター", 28);
            melodyColors.Add("オーバードライブギター", 29);
            melodyColors.Add("ディストーションギター", 30);
            melodyColors.Add("ギターハーモニクス", 31);
            melodyColors.Add("アコースティックベース", 32);
            melodyColors.Add("フィンガー・ベース", 33);
            melodyColors.Add("ピック・ベース", 34);
            melodyColors.Add("フレットレスベース", 35);
            melodyColors.Add("スラップベース 1", 36);
            melodyColors.Add("スラップベース 2", 37);
            melodyColors.Add("シンセベース 1", 38);
            melodyColors.Add("シンセベース 2", 39);
            melodyColors.Add("ヴァイオリン", 40);
            melodyColors.Add("ヴィオラ", 41);
            melodyColors.Add("チェロ", 42);
            melodyColors.Add("コントラバス", 43);
            melodyColors.Add("トレモロ", 44);
            melodyColors.Add("ピッチカート", 45);
            melodyColors.Add("ハープ", 46);
            melodyColors.Add("ティンパニ", 47);
            melodyColors.Add("ストリングアンサンブル 1", 48);
            melodyColors.Add("ストリングアンサンブル 2", 49);
            melodyColors.Add("シンセストリングス 1", 50);
            melodyColors.Add("シンセストリングス 2", 51);
            melodyColors.Add("声「あー」", 52);
            melodyColors.Add("声「おー」", 53);
            melodyColors.Add("シンセヴォイス", 54);
            melodyColors.Add("オーケストラヒット", 55);
            melodyColors.Add("トランペット", 56);
            melodyColors.Add("トロンボーン", 57);
            melodyColors.Add("チューバ", 58);
            melodyColors.Add("ミュートトランペット", 59);
            melodyColors.Add("フレンチ・ホルン", 60);
            melodyColors.Add("ブラスセクション", 61);
            melodyColors.Add("シンセブラス 1", 62);
            melodyColors.Add("シンセブラス 2", 63);
            melodyColors.Add("ソプラノサックス", 64);
            melodyColors.Add("アルトサックス", 65);
            melodyColors.Add("テナーサックス", 66);
            melodyColors.Add("バリトンサックス", 67);
            melodyColors.Add("オーボエ", 68);
            melodyColors.Add("イングリッシュホルン", 69);
            melodyColors.Add("ファゴット", 70);
            melodyColors.Add("クラリネット", 71);
            melodyColors.Add("ピッコロ", 72);
            melodyColors.Add("フルート", 73);
            melodyColors.Add("リコーダー", 74);
            melodyColors.Add("パンフルート", 75);
            melodyColors.Add("茶瓶", 76);
            melodyColors.Add("尺八", 77);
            melodyColors.Add("口笛", 78);
            melodyColors.Add("オカリナ", 79);
            melodyColors.Add("矩形波", 80);
            melodyColors.Add("ノコギリ波", 81);
            melodyColors.Add("カリオペ", 82);
            melodyColors.Add("チフ", 83);
            melodyColors.Add("チャラング", 84);
            melodyColors.Add("声", 85);
            melodyColors.Add("フィフスズ", 86);
            melodyColors.Add("バス + リード", 87);
            melodyColors.Add("ファンタジア", 88);
            melodyColors.Add("ウォーム", 89);
            melodyColors.Add("ポリシンセ", 90);
            melodyColors.Add("クワイア", 91);
            melodyColors.Add("ボウ", 92);
            melodyColors.Add("メタリック", 93);
            melodyColors.Add("ハロー", 94);
            melodyColors.Add("スウィープ", 95);
            melodyColors.Add("雨", 96);
            melodyColors.Add("サウンドトラック", 97);
            melodyColors.Add("クリスタル", 98);
            melodyColors.Add("アトモスフィア", 99);
            melodyColors.Add("ブライトネス", 100);
            melodyColors.Add("ゴブリン", 101);
            melodyColors.Add("エコー", 102);
            melodyColors.Add("サイファイ", 103);
            melodyColors.Add("シタール", 104);
            melodyColors.Add("バンジョー", 105);
            melodyColors.Add("三味線", 106);
            melodyColors.Add("琴", 107);
            melodyColors.Add("カリンバ", 108);
            melodyColors.Add("バグパイプ", 109);
            melodyColors.Add("フィドル", 110);
            melodyColors.Add("シャハナーイ", 111);
            melodyColors.Add("ティンクルベル", 112);
            melodyColors.Add("アゴゴ", 113);
            melodyColors.Add("スチールドラム", 114);
            melodyColors.Add("ウッドブロック", 115);
            melodyColors.Add("太鼓", 116);
            melodyColors.Add("メロディックタム", 117);
            melodyColors.Add("シンセドラム", 118);
            melodyColors.Add("逆シンバル", 119);
            melodyColors.Add("ギターフレットノイズ", 120);
            melodyColors.Add("ブレスノイズ", 121);
            melodyColors.Add("海岸", 122);
            melodyColors.Add("鳥の囀り", 123);
            melodyColors.Add("電話のベル", 124);
            melodyColors.Add("ヘリコプター", 125);
            melodyColors.Add("拍手", 126);
            melodyColors.Add("銃声", 127);

            foreach (String c in melodyColors.Keys)
            {
                listbox1.Items.Add(c);
            }

            // Events are checked every 50 ms, so a replayed event may sound up to about that much
            // later than its recorded offset.
            timer.Interval = 50;
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Plays every event that has fallen due since the last tick, not just one, so notes
        /// pressed within 50 ms of each other all sound. With playStart at 20,000 and events at
        /// offsets 700, 720 and 900, a tick at 20,730 plays the first two and stops at the third.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            PlayNote playNote = melodys[this.playPointer];
            while (playStart + playNote.time < Environment.TickCount)
            {
                if (playNote.isDown)
                {
                    midiout.Play(0, 60 + playNote.tone, 127);
                }
                else
                {
                    midiout.Stop(0, 60 + playNote.tone);
                }
                playPointer ++;
                // After the last event the pointer goes back to -1 and the timer stops, so the
                // loop never indexes past the end of the list.
                if( playPointer == melodys.Count )
                {
                    playPointer = -1;
                    timer.Stop();
                    Title = "ピアノ Touch!";
                    return;
                }
                playNote = melodys[this.playPointer];
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens output 0, starts it on instrument 0 (the first list entry), and resets it
            // before any key can be pressed.
            midiout.Open(0);
            midiout.SetInstrument(0, 0);
            midiout.Reset();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            midiout.Close();
        }

        /// <summary>
        /// Reads the key's position from the first field of its Tag; a Tag of "3,0" gives pos 3 and
        /// note 63. int.Parse throws if that field is not a number.
        /// </summary>
        private void PianoKeyDown(int id, Rectangle button)
        {
            String[] positions = button.Tag.ToString().Split(',');
            int pos = int.Parse(positions[0]);
            // A touch placed on a key raises TouchEnter as well as TouchDown; a key that already
            // sounds is not pressed again.
            if (button.Fill == selectBrush)
            {
                return;
            }
            midiout.Play(0, 60 + pos, 127);
            // Events are stored only while recording, with their offset from startTime.
            if (startTime != 0)
            {
                melodys.Add(new PlayNote(pos, Environment.TickCount - startTime, true));
            }
            button.Fill = selectBrush;
        }

        /// <summary>
        /// Mirrors PianoKeyDown. The second Tag field chooses which template key's Fill restores
        /// the look: "1" means a black key, and anything else a white one.
        /// </summary>
        private void PianoKeyUp(int id, Rectangle button)
        {
            String[] positions = button.Tag.ToString().Split(',');
            int pos = int.Parse(positions[0]);
            // Likewise TouchUp and TouchLeave both release it; only the first release counts.
            if (button.Fill != selectBrush)
            {
                return;
            }
            midiout.Stop(0, 60 + pos);
            if (startTime != 0)
            {
                melodys.Add(new PlayNote(pos, Environment.TickCount - startTime, false));
            }
            if (positions[1] == "1")
            {
                button.Fill = this.blackKey.Fill;
            }
            else
            {
                button.Fill = this.whiteKey.Fill;

            }
        }

        /// <summary>
        /// Handling the touch keeps WPF from promoting it to mouse events, so key_MouseDown does
        /// not also run and capture the mouse for a touch.
        /// </summary>
        private void key_TouchDown(object sender, TouchEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            this.PianoKeyDown(e.TouchDevice.Id, rect);
            e.Handled = true;
        }

        private void key_TouchUp(object sender, TouchEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            this.PianoKeyUp(e.TouchDevice.Id, rect);
            e.Handled = true;
        }

        /// <summary>
        /// A finger that slides onto a key presses it, so dragging across the keyboard plays each
        /// key in turn.
        /// </summary>
        private void key_TouchEnter(object sender, TouchEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            this.PianoKeyDown(e.TouchDevice.Id, rect);
            e.Handled = true;
        }

        /// <summary>
        /// Sliding off a key releases it, so only the key under the finger keeps sounding.
        /// </summary>
        private void key_TouchLeave(object sender, TouchEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            this.PianoKeyUp(e.TouchDevice.Id, rect);
            e.Handled = true;
        }

        private void key_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            // Mouse input always passes id 1.
            this.PianoKeyDown(1, rect);
            // The key keeps the mouse until the button is released, so the release reaches this
            // key even when the pointer has been dragged off it.
            rect.CaptureMouse();
        }

        private void key_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = (Rectangle)sender;
            this.PianoKeyUp(1, rect);
            rect.ReleaseMouseCapture();
        }

        private void melodyColorsGallery_SelectionChanged(object sender,
                                                           RoutedPropertyChangedEventArgs<object> e)
        {
            RibbonGalleryItem item
                 = e.NewValue as RibbonGalleryItem;
            // The item's Content text is the lookup key; text not in melodyColors makes the
            // indexer throw.
            int num = melodyColors[ item.Content.ToString() ];
            this.midiout.SetInstrument(0, num);
        }

        private void selectColor_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the list. Hidden keeps the list's layout space, so the rest of the window
            // does not shift.
            Boolean visible = this.listbox1.Visibility == Visibility.Visible;
            this.listbox1.Visibility = visible
                                     ? Visibility.Hidden : Visibility.Visible;
        }

        private void listbox1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The list closes first, so it also closes when nothing was selected.
            listbox1.Visibility = Visibility.Hidden;
            // SelectedItem is null if the click landed on the list without selecting anything; the
            // instrument then stays as it was.
            if (listbox1.SelectedItem == null)
            {
                return;
            }
            int num = melodyColors[ listbox1.SelectedItem.ToString() ];
            this.midiout.SetInstrument(0, num);
        }

        private void recordButton_Click(object sender, RoutedEventArgs e)
        {
            Title = "ピアノ Touch! (録音中)";
            // Starting 200 ms before now puts every recorded event at least 200 ms into the
            // recording, so a replay does not sound the first note the instant play is pressed.
            // Pressing record at tick 10,000 sets startTime to 9,800, and a key pressed at 10,500
            // is stored with offset 700.
            startTime = Environment.TickCount - 200;
            // Any earlier recording is discarded.
            melodys.Clear();
            this.playButton.IsEnabled = false;
            this.recordButton.IsEnabled = false;
            this.stopButton.IsEnabled = true;
        }

        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing recorded there is nothing to replay, and timer_Tick would index an
            // empty list.
            if (melodys.Count == 0)
            {
                return;
            }
            Title = "ピアノ Touch! (再生中)";
            // The timer starts before playPointer and playStart are set. That order is fine
            // because Tick can only run on this thread after the handler returns.
            timer.Start();
            playPointer = 0;
            playStart = Environment.TickCount;
            this.playButton.IsEnabled = false;
            this.recordButton.IsEnabled = false;
            this.stopButton.IsEnabled = true;
        }

        /// <summary>
        /// Ends whichever of recording or playback is running. Zeroing startTime stops the key
        /// handlers from recording, and stopping the timer halts playback.
        /// </summary>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            Title = "ピアノ Touch!";
            startTime = 0;
            timer.Stop();
            // A note that playback has pressed but not yet released is silenced.
            if (playPointer != -1)
            {
                midiout.Reset();
            }
            playPointer = -1;
            this.playButton.IsEnabled = true;
            this.recordButton.IsEnabled = true;
            this.stopButton.IsEnabled = false;
        }

        private void RibbonApplicationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window raises Closed, whose handler closes the MIDI output.
            this.Close();
        }
    }
}

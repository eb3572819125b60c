/*
 * Records one key event: the note number, a delay value, and whether it was pressed or released.
 */
using System;

namespace PianoTouch
{
public struct PlayNote
    {
        public int tone;//发出的音符
        public int time;//延时
        public bool isDown;//是否按响了
        public PlayNote(Int32 note, int time, bool isDown)
        {
            this.tone = note;
            this.time = time;
            this.isDown = isDown;
        }
    }
}

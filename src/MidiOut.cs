/*
 * Wraps the Windows winmm MIDI output functions. Open stores a device handle in a field, and
 * SetInstrument, Play, Stop and Reset then send packed short messages through it. Close or Dispose
 * releases the handle, so Open must come first and nothing should be sent after Close.
 */
using System;
using System.Runtime.InteropServices;

namespace PianoTouch
{
	internal class MidiOut : IDisposable
	{
        /// <summary>
        /// MIDI 功能描述结构体
        /// </summary>
        public struct MidiOutCaps
        {
            /// <summary>
            /// Field order and sizes follow the winmm output-capabilities layout, with the name
            /// marshalled as a fixed 32-byte array, so reordering them breaks marshalling.
            /// </summary>
            public Int16 mid;
            public Int16 pid;
            public Int32 driverVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public Byte[] name;
            public Int16 technology;
            public Int16 voices;
            public Int16 notes;
            public Int16 channelMask;
            public Int32 support;
        };

        /// <summary>
        /// Stays zero until Open fills it in; every send, reset and close uses this same handle.
        /// </summary>
        private IntPtr handle;
        /// <summary>
        /// midi 打开
        /// </summary>

        [DllImport("winmm.dll")]
        private static extern Int32 midiOutOpen(
          ref IntPtr handle,//返回句柄
          Int32 deviceID,//midi 设备ID编号,-1为MIDI_MAPPER(采用默认midi设备端口)
          IntPtr proc,//回调函数地址
          Int32 instance,//回调函数的另一操作
          Int32 flags//回调类型
        );

        [DllImport("winmm.dll")]
        private static extern Int32 midiOutClose(IntPtr handle);

        [DllImport("winmm.dll")]
        private static extern Int32 midiOutShortMsg(IntPtr handle, UInt32 message);//message:消息类型

        /// <summary>
        /// 将当前延时队列清除
        /// </summary>
        [DllImport("winmm.dll")]
        protected static extern Int32
         midiOutReset(
            IntPtr handle // midi出句柄
            );

        /// <summary>
        /// 获取midi设备操作
        /// </summary>
        [DllImport("winmm.dll")]
        protected static extern Int32 // returns 0 if successful
         midiOutGetDevCaps(
            Int32 deviceID,// midi device  get information about
            ref MidiOutCaps caps,// 设备的描述结构体data about device
            Int32 sizeOfMidiOutCaps);

        public void Open(int port)
        {
            // No callback is registered, since proc, instance and flags are all zero.
            midiOutOpen(ref handle, port, IntPtr.Zero, 0, 0);//作用是返回一个句柄handle，port为midi接口标识符
        }

        public void Close()
        {
            midiOutClose(handle);//关闭句柄操作
        }
//一些基本的midi操作
        /// <summary>
        /// 设置音轨上的乐器类型
        /// </summary>
   
        public void SetInstrument(int channel, int instrument)//参数为通道和通过midi键盘的标识获取的乐器
        {
            UInt32 message = 0;
            // Channel 2 and instrument 5 give 0xC2 + 0x0500 = 0x05C2; a channel above 15 or an
            // instrument above 127 would change the status byte or the neighbouring byte.
            message += (uint)(0xC0 + channel);
            //乐器类型在midi消息的第8~15位, 每个音轨的起始参数0xC0｜0x0n (n为channel,从0~F) 所以声音类型参数应设置为:(instrument << 8) + 0xC0 ｜ channel
            //32位message中包含MIDI事件数据，状态值为8位，0~7位为MIDI事件；8~15中参数1，16~23中参数2；最后8位保留。
            message += (uint)(0x100 * instrument);

            midiOutShortMsg(handle, message);
        }

        /// <summary>
        /// 弹奏细节函数
        /// </summary>  
        public void Play(int channel, int tone, int volume)//channel通道，tone音调，volume：声音大小
        {
            UInt32 message = 0;
            // Note-on: channel 0, tone 60 and volume 100 pack to 0x90 + 0x3C00 + 0x640000 =
            // 0x643C90.
            message += (uint)(0x90 + channel); //开始播放 144~159
            message += (uint)(0x100 * tone);
            message += (uint)(0x10000 * volume);

            midiOutShortMsg(handle, message);
        }

        // 停止函数
        public void Stop(int channel, int tone)
        {
            UInt32 message = 0;
            // Note-off with the third byte left zero, so the note is matched by channel and tone
            // alone.
            message += (uint)(0x80 + channel); //结束播放 
            message += (uint)(0x100 * tone);

            midiOutShortMsg(handle, message);
        }

        /// <summary>
        /// 将当前延时队列清除
        /// </summary>
        internal Int32 Reset()
        {
            return midiOutReset(handle);
        }

        /// <summary>
        /// 关闭midi句柄
        /// </summary>
        public void Dispose()
        {
            // Closing here lets a using block release the device.
            Close();
        }
    }
}

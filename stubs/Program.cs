// 编程器的替身（stand-in）：这里没有真实的编程器与芯片，本程序只在串口上扮演它们，
// 让 SerialCom 能连接、上电、读写寄存器、设置零位和固化。它不是编程器的固件。
//
// 用法: ProgrammerStub <串口名> [磁铁角度(度，默认 0)]
// 串口 115200 8N1，帧格式 $A,B,C,XXXX,YYYY,ZZZZ#，每收到一帧打印一行。
using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace ProgrammerStub
{
    class Program
    {
        static SerialPort Port;
        static Encoding Enc;
        static double MagnetDeg;

        // 芯片寄存器：Regs 为当前值，Burned 为已固化的值（上电时载入）
        static byte[] Regs = new byte[0x10000];
        static byte[] Burned = new byte[0x10000];
        static bool SupplyOn = false, CommOn = false;

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("用法: ProgrammerStub <串口名> [磁铁角度]");
                return;
            }
            if (args.Length > 1)
            {
                MagnetDeg = double.Parse(args[1], CultureInfo.InvariantCulture);
            }
            // 与程序解码一致：Windows 上为系统 ANSI 代码页
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Enc = Encoding.GetEncoding(0);

            // 出厂值，能通过程序的上电检查
            Burned[0x22] = 0x01;    //芯片ID，非00非FF
            Burned[0x24] = 0x10;    //(0x24 & 0x30) == 0x10
            Burned[0x27] = 0xD8;    //(0x27 & 0xD8) == 0xD8
            Burned[0x28] = 0x04;    //bit 2
            Burned[0x29] = 0x04;    //bit 2
            Burned.CopyTo(Regs, 0);

            Port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
            Port.Open();
            Console.WriteLine("编程器替身已打开 " + args[0] + "，磁铁角度 " + MagnetDeg + "°");

            StringBuilder frame = new StringBuilder();
            bool inFrame = false;
            while (true)
            {
                int c = Port.ReadByte();
                if (c < 0)
                    break;
                if (c == '$')
                {
                    frame.Clear();
                    inFrame = true;
                }
                else if (c == '#' && inFrame)
                {
                    inFrame = false;
                    Console.WriteLine("$" + frame + "#");
                    Answer(frame.ToString().Split(','));
                }
                else if (inFrame)
                {
                    frame.Append((char)c);
                }
            }
        }

        static bool ChipAnswers()
        {
            return SupplyOn && CommOn;
        }

        static void Reply(string text)
        {
            byte[] data = Enc.GetBytes(text);
            Port.Write(data, 0, data.Length);
        }

        static void Answer(string[] f)
        {
            if (f.Length < 6)
                return;
            string cmd = f[0] + "," + f[1] + "," + f[2];
            switch (cmd)
            {
                case "V,V,V":   //版本查询
                    Reply("V19.0%");
                    break;
                case "R,P,W":   //0001 芯片电源，0003 通信电源（0003 同时拉高自校准管脚）
                    bool on = f[5] != "0000";
                    if (f[4] == "0001")
                    {
                        if (on && !SupplyOn)
                        {
                            Burned.CopyTo(Regs, 0);     //上电载入已固化的数据，未固化的写入丢失
                        }
                        SupplyOn = on;
                    }
                    else if (f[4] == "0003")
                    {
                        CommOn = on;
                    }
                    break;
                case "C,I,R":   //读寄存器
                case "C,S,R":   //读自校准状态寄存器 0x113
                    int addr = Convert.ToInt32(f[4], 16);
                    Reply("IIC Read\t" + f[4] + "\t" + ReadReg(addr).ToString("X2") + "\n");
                    break;
                case "C,I,W":   //写寄存器，取数据的低字节
                    if (ChipAnswers())
                    {
                        Regs[Convert.ToInt32(f[4], 16)] = (byte)Convert.ToInt32(f[5], 16);
                    }
                    Reply("IIC Write\t" + f[4] + "\t" + f[5] + "\n");
                    break;
                case "Z,E,R":   //设置零位：当前角度读数变为 ZZZZ * 360 / 4096 度
                    if (ChipAnswers())
                    {
                        int zero = (MagnetRaw12() - Convert.ToInt32(f[5], 16)) & 0xFFF;
                        Regs[0x32] = (byte)((Regs[0x32] & 0xF0) | (zero >> 8));
                        Regs[0x33] = (byte)(zero & 0xFF);
                    }
                    break;
                case "P,R,O":   //固化
                    if (ChipAnswers())
                    {
                        Regs.CopyTo(Burned, 0);
                        Reply("固化成功");
                    }
                    else
                    {
                        Reply("固化失败");
                    }
                    break;
            }
        }

        // 磁铁角度，12位（一圈4096）
        static int MagnetRaw12()
        {
            return (int)Math.Round(MagnetDeg * 4096 / 360) & 0xFFF;
        }

        // 芯片角度，14位：磁铁角度减去零位（零位12位，在 0x32[3:0] 与 0x33）
        static int Angle14()
        {
            int raw14 = (int)Math.Round(MagnetDeg * 16384 / 360) & 0x3FFF;
            int zero = ((Regs[0x32] & 0x0F) << 8) | Regs[0x33];
            return (raw14 - zero * 4) & 0x3FFF;
        }

        static byte ReadReg(int addr)
        {
            if (!ChipAnswers())
                return 0xFF;    //芯片未上电
            if (addr == 0x03)
                return (byte)(Angle14() >> 6);          //角度 bit13..6
            if (addr == 0x04)
                return (byte)((Angle14() & 0x3F) << 2); //角度 bit5..0
            return Regs[addr];
        }
    }
}

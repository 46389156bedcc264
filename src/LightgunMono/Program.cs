using System;
using System.Threading;

namespace LightgunMono
{
    class Program
    {
        static void Main(string[] args)
        {
            Lightgun Player1 = new Lightgun();
            Thread Player1Thread = new Thread(() => Player1.LightgunStart(args, 0));
            Player1Thread.Start();
            //Player 2 takes the first lightgun that player 1 did not, so wait until player 1 has found one or ended
            while (Player1.LightgunFoundIndex == -1 && Player1Thread.IsAlive)
            {
                Thread.Sleep(10);
            }
            Lightgun Player2 = new Lightgun();
            Player2.Player2 = true;
            Player2.LightgunGunName = "Lightgun2";
            Player2.OtherLightgunIndex = Player1.LightgunFoundIndex;
            Thread Player2Thread = new Thread(() => Player2.LightgunStart(args, 0));
            Player2Thread.Start();
            Player1Thread.Join();
            Player2Thread.Join();
        }
    }
}

// Does Android's part on this machine: creates the head's MainActivity, runs its OnCreate and the
// main loop. The headless platform prints what is shown (pages, alerts, action sheets) until Ctrl+C.
using System;
using System.Threading;
using peltanix.Droid;
using Xamarin.Forms.Platform.Android;

var stop = new CancellationTokenSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };

HeadlessPlatform.Post(() => new MainActivity().PerformCreate(null));
HeadlessPlatform.RunMainLoop(stop.Token);

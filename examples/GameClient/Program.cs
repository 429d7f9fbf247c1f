// Example: how a game client joins the parts. A Form hosts GraphicsMgr and draws, every frame
// through the render list, a sprite with attached text cut from a small sheet, and a shield
// fetched from the shield file stand-in as a texture; a mouse click plays an interface sound;
// the title comes from DDText; a trigger goes to the statistics stand-in, with Terminate on close.
// Start it with examples/run (see README): GameClient.exe <statistics port> [seconds until it closes]
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DXGraphics;
using Localization;
using StatTracking;
using Stronghold.ShieldClient;

static class Program
{
    class GameForm : Form
    {
        // Lets the unattended run click the window as a user would.
        public void ClickAt(int x, int y)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }
    }

    [STAThread]
    static void Main(string[] args)
    {
        // Assets are read from beside the program and from the current folder, as a game's are.
        Directory.SetCurrentDirectory(Application.StartupPath);

        DDText.loadText(Application.StartupPath + Path.DirectorySeparatorChar);
        GameForm form = new GameForm { ClientSize = new Size(640, 480), Text = DDText.getText(DDText.TEXT_UpdatingName) };
        Console.WriteLine("Window title from DDText: " + form.Text);
        form.Show();

        GraphicsMgr gfx = new GraphicsMgr();
        Console.WriteLine("GraphicsMgr.InitControl: " + (gfx.InitControl(form) ?? "device ready"));
        gfx.Initialize();
        gfx.initFont(new FontDesc { Family = "DejaVu Sans", Height = 14 }, null);

        int sheet = gfx.loadSprites(Path.Combine("assets", "sheet.xml"));
        SpriteWrapper unit = new SpriteWrapper();
        unit.Initialize(gfx, sheet, 0);
        unit.PosX = 100;
        unit.PosY = 100;
        unit.initAnim(0, 2, 1, 250);
        unit.attachText("walker", new Point(0, -16), Color.Yellow, false, true);
        Console.WriteLine("Sprite sheet " + sheet + ": " + gfx.getSpriteLoader(sheet).UVData.UVAreaList.Count + " sprites");

        Audio audio = new Audio();
        audio.initAudio();
        Console.WriteLine("Audio working: " + audio.SoundWorking);

        StatTrackingClient stats = StatTrackingClient.Instance();
        stats.Init("http://127.0.0.1:" + args[0], "example-player");

        // The player's shield, named by the md5 of the player's id, from the shield file stand-in.
        Stubs.ShieldFileServer shieldServer = new Stubs.ShieldFileServer("shields");
        constants.URL_bin = shieldServer.Prefix + "player/";
        ShieldFactory shields = new ShieldFactory();
        shields.downloadPlayerShieldSync(stats.CalculateMD5Hash("example-player"));
        Shield shield = shields.getPlayerShield();
        Bitmap shieldBitmap = shield.Render(100, 110);
        int shieldTexture = gfx.loadTextureFromBitmap(shieldBitmap);
        Console.WriteLine("Shield from " + constants.URL_bin + ": " + shieldBitmap.Width + "x" + shieldBitmap.Height + ", centre pixel " + shieldBitmap.GetPixel(50, 55) + ", texture " + shieldTexture);

        int frames = 0;
        gfx.initRenderCallback(delegate
        {
            unit.Update();
            unit.AddToRenderList();
            gfx.beginSprites();
            gfx.RenderList.drawLayers();
            gfx.Draw2D(gfx.getTexture(shieldTexture), new Rectangle(0, 0, 100, 110), new SizeF(100, 110), new PointF(500, 20), Color.White);
            gfx.endSprites();
        });

        DateTime last = DateTime.Now;
        Timer frameTimer = new Timer { Interval = 16 };
        frameTimer.Tick += delegate
        {
            if (gfx.leftClick)
            {
                audio.playInterfaceSound("click");
                Console.WriteLine("Click: interface sound playing: " + audio.isSoundPlaying("click"));
                stats.ActivateTrigger(TriggerTypeID.FacebookShare, 1);
                Console.WriteLine("Click: FacebookShare trigger sent to the statistics client");
            }
            stats.Update((DateTime.Now - last).TotalSeconds);
            last = DateTime.Now;
            gfx.D3DDevice.Drawn.Clear();
            gfx.render(true);
            if (++frames == 10)
            {
                Console.WriteLine("Frame 10 drew: " + string.Join("; ", gfx.D3DDevice.Drawn));
            }
            gfx.clearInput();
            audio.update();
        };
        frameTimer.Start();

        form.FormClosed += delegate
        {
            frameTimer.Stop();
            stats.Terminate();
            Console.WriteLine("Statistics client terminated after " + frames + " frames");
            audio.closeAudio();
            gfx.closeDevice();
            shieldServer.Dispose();
        };

        if (args.Length > 1)
        {
            Timer clickTimer = new Timer { Interval = 1000 };
            clickTimer.Tick += delegate { clickTimer.Stop(); form.ClickAt(110, 110); };
            clickTimer.Start();
            Timer closeTimer = new Timer { Interval = int.Parse(args[1]) * 1000 };
            closeTimer.Tick += delegate { closeTimer.Stop(); form.Close(); };
            closeTimer.Start();
        }
        Application.Run(form);
    }
}

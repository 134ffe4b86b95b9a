namespace WaveAssetViewer
{
    using System;

    public partial class CubeMapWidget
    {
        private global::Gtk.Table table2;
        private global::Gtk.Button backButton;
        private global::Gtk.Button bottomButton;
        private global::Gtk.Button frontButton;
        private global::Gtk.Label label2;
        private global::Gtk.Label label3;
        private global::Gtk.Label label4;
        private global::Gtk.Label label5;
        private global::Gtk.Label label6;
        private global::Gtk.Label label7;
        private global::Gtk.Button leftButton;
        private global::Gtk.Button rightButton;
        private global::Gtk.Button topButton;

        protected virtual void Build()
        {
            global::Stetic.Gui.Initialize(this);
            // Widget WaveAssetViewer.CubeMapWidget
            global::Stetic.BinContainer.Attach(this);

            this.Name = "WaveAssetViewer.CubeMapWidget";

            // Container child WaveAssetViewer.CubeMapWidget.Gtk.Container+ContainerChild
            this.table2 = new global::Gtk.Table(((uint)(4)), ((uint)(6)), false);
            this.table2.Name = "table2";
            this.table2.RowSpacing = ((uint)(6));
            this.table2.ColumnSpacing = ((uint)(6));
            // Container child table2.Gtk.Table+TableChild
            this.backButton = new global::Gtk.Button();
            this.backButton.WidthRequest = 110;
            this.backButton.HeightRequest = 110;
            this.backButton.CanFocus = true;
            this.backButton.Name = "backButton";
            this.backButton.UseUnderline = true;
            global::Gtk.Image w1 = new global::Gtk.Image();
            w1.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.backButton.Image = w1;
            this.table2.Add(this.backButton);
            global::Gtk.Table.TableChild w2 = ((global::Gtk.Table.TableChild)(this.table2[this.backButton]));
            w2.TopAttach = ((uint)(2));
            w2.BottomAttach = ((uint)(3));
            w2.LeftAttach = ((uint)(4));
            w2.RightAttach = ((uint)(5));
            w2.XOptions = global::Gtk.AttachOptions.Fill;
            w2.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.bottomButton = new global::Gtk.Button();
            this.bottomButton.WidthRequest = 110;
            this.bottomButton.HeightRequest = 110;
            this.bottomButton.CanFocus = true;
            this.bottomButton.Name = "bottomButton";
            this.bottomButton.UseUnderline = true;
            global::Gtk.Image w3 = new global::Gtk.Image();
            w3.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.bottomButton.Image = w3;
            this.table2.Add(this.bottomButton);
            global::Gtk.Table.TableChild w4 = ((global::Gtk.Table.TableChild)(this.table2[this.bottomButton]));
            w4.TopAttach = ((uint)(1));
            w4.BottomAttach = ((uint)(2));
            w4.LeftAttach = ((uint)(4));
            w4.RightAttach = ((uint)(5));
            w4.XOptions = global::Gtk.AttachOptions.Fill;
            w4.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.frontButton = new global::Gtk.Button();
            this.frontButton.WidthRequest = 110;
            this.frontButton.HeightRequest = 110;
            this.frontButton.CanFocus = true;
            this.frontButton.Name = "frontButton";
            this.frontButton.UseUnderline = true;
            global::Gtk.Image w5 = new global::Gtk.Image();
            w5.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.frontButton.Image = w5;
            this.table2.Add(this.frontButton);
            global::Gtk.Table.TableChild w6 = ((global::Gtk.Table.TableChild)(this.table2[this.frontButton]));
            w6.TopAttach = ((uint)(2));
            w6.BottomAttach = ((uint)(3));
            w6.LeftAttach = ((uint)(2));
            w6.RightAttach = ((uint)(3));
            w6.XOptions = global::Gtk.AttachOptions.Fill;
            w6.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label2 = new global::Gtk.Label();
            this.label2.WidthRequest = 80;
            this.label2.Name = "label2";
            this.label2.LabelProp = global::Mono.Unix.Catalog.GetString("Left");
            this.table2.Add(this.label2);
            global::Gtk.Table.TableChild w7 = ((global::Gtk.Table.TableChild)(this.table2[this.label2]));
            w7.LeftAttach = ((uint)(3));
            w7.RightAttach = ((uint)(4));
            w7.XOptions = global::Gtk.AttachOptions.Fill;
            w7.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label3 = new global::Gtk.Label();
            this.label3.WidthRequest = 80;
            this.label3.Name = "label3";
            this.label3.LabelProp = global::Mono.Unix.Catalog.GetString("Right");
            this.table2.Add(this.label3);
            global::Gtk.Table.TableChild w8 = ((global::Gtk.Table.TableChild)(this.table2[this.label3]));
            w8.LeftAttach = ((uint)(1));
            w8.RightAttach = ((uint)(2));
            w8.XOptions = global::Gtk.AttachOptions.Fill;
            w8.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label4 = new global::Gtk.Label();
            this.label4.WidthRequest = 80;
            this.label4.Name = "label4";
            this.label4.LabelProp = global::Mono.Unix.Catalog.GetString("Bottom");
            this.table2.Add(this.label4);
            global::Gtk.Table.TableChild w9 = ((global::Gtk.Table.TableChild)(this.table2[this.label4]));
            w9.TopAttach = ((uint)(1));
            w9.BottomAttach = ((uint)(2));
            w9.LeftAttach = ((uint)(3));
            w9.RightAttach = ((uint)(4));
            w9.XOptions = global::Gtk.AttachOptions.Fill;
            w9.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label5 = new global::Gtk.Label();
            this.label5.WidthRequest = 80;
            this.label5.Name = "label5";
            this.label5.LabelProp = global::Mono.Unix.Catalog.GetString("Back");
            this.table2.Add(this.label5);
            global::Gtk.Table.TableChild w10 = ((global::Gtk.Table.TableChild)(this.table2[this.label5]));
            w10.TopAttach = ((uint)(2));
            w10.BottomAttach = ((uint)(3));
            w10.LeftAttach = ((uint)(3));
            w10.RightAttach = ((uint)(4));
            w10.XOptions = global::Gtk.AttachOptions.Fill;
            w10.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label6 = new global::Gtk.Label();
            this.label6.WidthRequest = 80;
            this.label6.Name = "label6";
            this.label6.LabelProp = global::Mono.Unix.Catalog.GetString("Top");
            this.table2.Add(this.label6);
            global::Gtk.Table.TableChild w11 = ((global::Gtk.Table.TableChild)(this.table2[this.label6]));
            w11.TopAttach = ((uint)(1));
            w11.BottomAttach = ((uint)(2));
            w11.LeftAttach = ((uint)(1));
            w11.RightAttach = ((uint)(2));
            w11.XOptions = global::Gtk.AttachOptions.Fill;
            w11.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.label7 = new global::Gtk.Label();
            this.label7.WidthRequest = 80;
            this.label7.Name = "label7";
            this.label7.LabelProp = global::Mono.Unix.Catalog.GetString("Front");
            this.table2.Add(this.label7);
            global::Gtk.Table.TableChild w12 = ((global::Gtk.Table.TableChild)(this.table2[this.label7]));
            w12.TopAttach = ((uint)(2));
            w12.BottomAttach = ((uint)(3));
            w12.LeftAttach = ((uint)(1));
            w12.RightAttach = ((uint)(2));
            w12.XOptions = global::Gtk.AttachOptions.Fill;
            w12.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.leftButton = new global::Gtk.Button();
            this.leftButton.WidthRequest = 110;
            this.leftButton.HeightRequest = 110;
            this.leftButton.CanFocus = true;
            this.leftButton.Name = "leftButton";
            this.leftButton.UseUnderline = true;
            global::Gtk.Image w13 = new global::Gtk.Image();
            w13.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.leftButton.Image = w13;
            this.table2.Add(this.leftButton);
            global::Gtk.Table.TableChild w14 = ((global::Gtk.Table.TableChild)(this.table2[this.leftButton]));
            w14.LeftAttach = ((uint)(4));
            w14.RightAttach = ((uint)(5));
            w14.XOptions = global::Gtk.AttachOptions.Fill;
            w14.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.rightButton = new global::Gtk.Button();
            this.rightButton.WidthRequest = 110;
            this.rightButton.HeightRequest = 110;
            this.rightButton.CanFocus = true;
            this.rightButton.Name = "rightButton";
            this.rightButton.UseUnderline = true;
            global::Gtk.Image w15 = new global::Gtk.Image();
            w15.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.rightButton.Image = w15;
            this.table2.Add(this.rightButton);
            global::Gtk.Table.TableChild w16 = ((global::Gtk.Table.TableChild)(this.table2[this.rightButton]));
            w16.LeftAttach = ((uint)(2));
            w16.RightAttach = ((uint)(3));
            w16.XOptions = global::Gtk.AttachOptions.Fill;
            w16.YOptions = global::Gtk.AttachOptions.Fill;
            // Container child table2.Gtk.Table+TableChild
            this.topButton = new global::Gtk.Button();
            this.topButton.WidthRequest = 110;
            this.topButton.HeightRequest = 110;
            this.topButton.CanFocus = true;
            this.topButton.Name = "topButton";
            this.topButton.UseUnderline = true;
            global::Gtk.Image w17 = new global::Gtk.Image();
            w17.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/Preview/cubeMap.png"));
            this.topButton.Image = w17;
            this.table2.Add(this.topButton);
            global::Gtk.Table.TableChild w18 = ((global::Gtk.Table.TableChild)(this.table2[this.topButton]));
            w18.TopAttach = ((uint)(1));
            w18.BottomAttach = ((uint)(2));
            w18.LeftAttach = ((uint)(2));
            w18.RightAttach = ((uint)(3));
            w18.XOptions = global::Gtk.AttachOptions.Fill;
            w18.YOptions = global::Gtk.AttachOptions.Fill;
            this.Add(this.table2);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.Hide();
            this.topButton.Clicked += new global::System.EventHandler(this.OnTopButtonClicked);
            this.rightButton.Clicked += new global::System.EventHandler(this.OnRightButtonClicked);
            this.leftButton.Clicked += new global::System.EventHandler(this.OnLeftButtonClicked);
            this.frontButton.Clicked += new global::System.EventHandler(this.OnFrontButtonClicked);
            this.bottomButton.Clicked += new global::System.EventHandler(this.OnBottomButtonClicked);
            this.backButton.Clicked += new global::System.EventHandler(this.OnBackButtonClicked);
        }
    }
}

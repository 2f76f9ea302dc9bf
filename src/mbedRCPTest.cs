/*
 * Runs a Windows Forms test panel that drives an mbed board over HTTP RPC. On load it reads the
 * board URL from application settings and builds an HTTPRPC connection. It keeps that connection's
 * mbed object only if the board answered. It then creates digital, analog and PWM interface
 * objects bound to LED and pin names, which the checkbox, button and track bar handlers read and
 * write. Those handlers either test the interface fields for null or catch NullReferenceException,
 * so the panel stays usable when the board was unreachable at load. A one-second timer polls
 * IsAlive to update the status label, and Reset reruns the load when no mbed object was obtained.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using org.mbed.RPC;

namespace mbedRPC.Test
{
    public partial class mbedRCPTest : Form
    {
        public mbedRCPTest()
        {
            InitializeComponent();
        }
        private Button btnExit;
        private Button btnFlash;
        private CheckBox checkBoxLED1;
        private CheckBox checkBoxLED2;
        private CheckBox checkBoxLED3;
        private Button btnAnalog;
        private TrackBar trackBarAnalogOut;
        private TextBox textBoxVoltage;
        private Label labelVoltOut;
        private Label labelVoltageIn;
        private Label labelVoltage;
        private Button btnPWM;
        private Label labelAsk;
        private Label labelAnswer;
        private Button btnReset;
        private System.Windows.Forms.Timer timerRPC;
        private DigitalOut led1;
        private DigitalOut led2;
        private DigitalOut led3;
        private DigitalOut led4;
        private AnalogOut analogOut;
        private AnalogIn analogIn;
        private PwmOut pwmOut;
        private HTTPRPC mbedHTTP;
        private org.mbed.RPC.mbed mbed;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnFlash = new System.Windows.Forms.Button();
            this.checkBoxLED1 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED2 = new System.Windows.Forms.CheckBox();
            this.checkBoxLED3 = new System.Windows.Forms.CheckBox();
            this.btnAnalog = new System.Windows.Forms.Button();
            this.trackBarAnalogOut = new System.Windows.Forms.TrackBar();
            this.textBoxVoltage = new System.Windows.Forms.TextBox();
            this.labelVoltOut = new System.Windows.Forms.Label();
            this.labelVoltageIn = new System.Windows.Forms.Label();
            this.labelVoltage = new System.Windows.Forms.Label();
            this.btnPWM = new System.Windows.Forms.Button();
            this.labelAsk = new System.Windows.Forms.Label();
            this.labelAnswer = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.timerRPC = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAnalogOut)).BeginInit();
            this.SuspendLayout();
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(410, 294);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(94, 33);
            this.btnExit.TabIndex = 0;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnFlash
            // 
            this.btnFlash.Location = new System.Drawing.Point(284, 294);
            this.btnFlash.Name = "btnFlash";
            this.btnFlash.Size = new System.Drawing.Size(120, 33);
            this.btnFlash.TabIndex = 1;
            this.btnFlash.Text = "Flashing LED 2+3";
            this.btnFlash.UseVisualStyleBackColor = true;
            this.btnFlash.Click += new System.EventHandler(this.btnFlash_Click);
            // 
            // checkBoxLED1
            // 
            this.checkBoxLED1.AutoSize = true;
            this.checkBoxLED1.Location = new System.Drawing.Point(13, 183);
            this.checkBoxLED1.Name = "checkBoxLED1";
            this.checkBoxLED1.Size = new System.Drawing.Size(442, 17);
            this.checkBoxLED1.TabIndex = 2;
            this.checkBoxLED1.Text = "LED1 (WEB Server is blinking this one. If you are fast enough you can see it flic" +
                "kering...)";
            this.checkBoxLED1.UseVisualStyleBackColor = true;
            this.checkBoxLED1.CheckedChanged += new System.EventHandler(this.checkBoxLED1_CheckedChanged);
            // 
            // checkBoxLED2
            // 
            this.checkBoxLED2.AutoSize = true;
            this.checkBoxLED2.Location = new System.Drawing.Point(12, 206);
            this.checkBoxLED2.Name = "checkBoxLED2";
            this.checkBoxLED2.Size = new System.Drawing.Size(53, 17);
            this.checkBoxLED2.TabIndex = 3;
            this.checkBoxLED2.Text = "LED2";
            this.checkBoxLED2.UseVisualStyleBackColor = true;
            this.checkBoxLED2.CheckedChanged += new System.EventHandler(this.checkBoxLED2_CheckedChanged);
            // 
            // checkBoxLED3
            // 
            this.checkBoxLED3.AutoSize = true;
            this.checkBoxLED3.Location = new System.Drawing.Point(12, 229);
            this.checkBoxLED3.Name = "checkBoxLED3";
            this.checkBoxLED3.Size = new System.Drawing.Size(53, 17);
            this.checkBoxLED3.TabIndex = 5;
            this.checkBoxLED3.Text = "LED3";
            this.checkBoxLED3.UseVisualStyleBackColor = true;
            this.checkBoxLED3.CheckedChanged += new System.EventHandler(this.checkBoxLED3_CheckedChanged);
            // 
            // btnAnalog
            // 
            this.btnAnalog.Location = new System.Drawing.Point(184, 294);
            this.btnAnalog.Name = "btnAnalog";
            this.btnAnalog.Size = new System.Drawing.Size(94, 33);
            this.btnAnalog.TabIndex = 6;
            this.btnAnalog.Text = "Analog";
            this.btnAnalog.UseVisualStyleBackColor = true;
            this.btnAnalog.Click += new System.EventHandler(this.btnAnalog_Click);
            // 
            // trackBarAnalogOut
            // 
            this.trackBarAnalogOut.LargeChange = 1;
            this.trackBarAnalogOut.Location = new System.Drawing.Point(16, 93);
            this.trackBarAnalogOut.Name = "trackBarAnalogOut";
            this.trackBarAnalogOut.Size = new System.Drawing.Size(488, 45);
            this.trackBarAnalogOut.TabIndex = 7;
            this.trackBarAnalogOut.ValueChanged += new System.EventHandler(this.trackBarAnalogOut_ValueChanged);
            // 
            // textBoxVoltage
            // 
            this.textBoxVoltage.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.textBoxVoltage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxVoltage.Location = new System.Drawing.Point(73, 141);
            this.textBoxVoltage.Name = "textBoxVoltage";
            this.textBoxVoltage.ReadOnly = true;
            this.textBoxVoltage.Size = new System.Drawing.Size(72, 13);
            this.textBoxVoltage.TabIndex = 8;
            // 
            // labelVoltOut
            // 
            this.labelVoltOut.AutoSize = true;
            this.labelVoltOut.Location = new System.Drawing.Point(9, 141);
            this.labelVoltOut.Name = "labelVoltOut";
            this.labelVoltOut.Size = new System.Drawing.Size(64, 13);
            this.labelVoltOut.TabIndex = 9;
            this.labelVoltOut.Text = "Voltage out:";
            // 
            // labelVoltageIn
            // 
            this.labelVoltageIn.AutoSize = true;
            this.labelVoltageIn.Location = new System.Drawing.Point(10, 64);
            this.labelVoltageIn.Name = "labelVoltageIn";
            this.labelVoltageIn.Size = new System.Drawing.Size(57, 13);
            this.labelVoltageIn.TabIndex = 10;
            this.labelVoltageIn.Text = "Voltage in:";
            // 
            // labelVoltage
            // 
            this.labelVoltage.AutoSize = true;
            this.labelVoltage.Location = new System.Drawing.Point(145, 141);
            this.labelVoltage.Name = "labelVoltage";
            this.labelVoltage.Size = new System.Drawing.Size(14, 13);
            this.labelVoltage.TabIndex = 11;
            this.labelVoltage.Text = "V";
            // 
            // btnPWM
            // 
            this.btnPWM.Location = new System.Drawing.Point(84, 294);
            this.btnPWM.Name = "btnPWM";
            this.btnPWM.Size = new System.Drawing.Size(94, 33);
            this.btnPWM.TabIndex = 12;
            this.btnPWM.Text = "PWM LED4";
            this.btnPWM.UseVisualStyleBackColor = true;
            this.btnPWM.Click += new System.EventHandler(this.btnPWM_Click);
            // 
            // labelAsk
            // 
            this.labelAsk.AutoSize = true;
            this.labelAsk.Location = new System.Drawing.Point(9, 14);
            this.labelAsk.Name = "labelAsk";
            this.labelAsk.Size = new System.Drawing.Size(100, 13);
            this.labelAsk.TabIndex = 13;
            this.labelAsk.Text = "Is MBED available?";
            // 
            // labelAnswer
            // 
            this.labelAnswer.AutoSize = true;
            this.labelAnswer.Location = new System.Drawing.Point(10, 38);
            this.labelAnswer.Name = "labelAnswer";
            this.labelAnswer.Size = new System.Drawing.Size(103, 13);
            this.labelAnswer.TabIndex = 14;
            this.labelAnswer.Text = "<Answer to show...>";
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(115, 8);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(85, 23);
            this.btnReset.TabIndex = 15;
            this.btnReset.Text = "Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // timerRPC
            // 
            this.timerRPC.Enabled = true;
            this.timerRPC.Interval = 1000;
            this.timerRPC.Tick += new System.EventHandler(this.timerRPC_Tick);
            // 
            // mbedRCPTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(516, 339);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.labelAnswer);
            this.Controls.Add(this.labelAsk);
            this.Controls.Add(this.btnPWM);
            this.Controls.Add(this.labelVoltage);
            this.Controls.Add(this.labelVoltageIn);
            this.Controls.Add(this.labelVoltOut);
            this.Controls.Add(this.textBoxVoltage);
            this.Controls.Add(this.trackBarAnalogOut);
            this.Controls.Add(this.btnAnalog);
            this.Controls.Add(this.checkBoxLED3);
            this.Controls.Add(this.checkBoxLED2);
            this.Controls.Add(this.checkBoxLED1);
            this.Controls.Add(this.btnFlash);
            this.Controls.Add(this.btnExit);
            this.Name = "mbedRCPTest";
            this.Text = "mbedRCPTest";
            this.Load += new System.EventHandler(this.mbedRCPTest_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAnalogOut)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// If the board was never reached, mbed is null and delete throws NullReferenceException;
        /// that is caught and printed so the form still closes.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            try
            {
                mbed.delete();
                Debug.Print("Complete");
            }
            catch (NullReferenceException nullRefExc)
            {
                Debug.Print("No Reference: " + nullRefExc.Message);
            }
            this.Close();
        }

        private void mbedRCPTest_Load(object sender, EventArgs e)
        {
            // URL of the mbed web server
            String mbedURL = Properties.Settings.Default.mbedURL;

            Debug.Print("mbed RPC Hello World");
            // create RPC interface to mbed
            mbedHTTP = new HTTPRPC(mbedURL);

            // Both branches show the same status text. Only the alive branch stores the mbed
            // object, so mbed stays null after a failed connection.
            if (!mbedHTTP.IsAlive)
            {
                labelAnswer.Text = mbedHTTP.StatusMessage;
            }
            else { 
                labelAnswer.Text = mbedHTTP.StatusMessage;
                mbed = mbedHTTP.MBED; // get the mbed object from the dispatcher

            }
            // create the RPC interface objects to the mbed

            try {
                // When mbed is null these constructors still run with it. Any exception is
                // printed, and the fields not yet assigned stay null, which the handlers' null
                // checks and catches depend on.
                led1 = new DigitalOut(mbed, org.mbed.RPC.mbedRPC.LED1);
                led2 = new DigitalOut(mbed, org.mbed.RPC.mbedRPC.LED2);
                led3 = new DigitalOut(mbed, org.mbed.RPC.mbedRPC.LED3);
                led4 = new DigitalOut(mbed, org.mbed.RPC.mbedRPC.LED4);
                analogOut = new AnalogOut(mbed, org.mbed.RPC.mbedRPC.p18);
                analogIn = new AnalogIn(mbed, org.mbed.RPC.mbedRPC.p19);
                // The PWM object is bound to LED4, the same pin as led4.
                pwmOut = new PwmOut(mbed, org.mbed.RPC.mbedRPC.LED4);

            }
            catch( NullReferenceException nullRefExc){
                Debug.Print("No Reference at loading test: "+nullRefExc.Message);
            }
            catch (Exception loadErr)
            {
                Debug.Print("Error at loading test: " + loadErr.Message);
            }
        }

        /// <summary>
        /// Each of the n cycles lights LED2 for 250 ms and then LED3 for 250 ms, so flash(5) takes
        /// about 2.5 s. Both LEDs are turned off at the end. Thread.Sleep runs on the UI thread, so
        /// the form does not respond while flashing.
        /// </summary>
        private void flash(int n)
        {
            try
            {
                for (int i = 0; i < n; i++)
                {
                    led2.write(1);
                    led3.write(0);
                    Thread.Sleep(250);
                    led2.write(0);
                    led3.write(1);
                    Thread.Sleep(250);
                }
                led3.write(0);
                led2.write(0);
                


            }
            catch (NullReferenceException nullRefExc)
            {
                Debug.Print("No Reference: "+nullRefExc.Message);

            }







        }

        private void btnFlash_Click(object sender, EventArgs e)
        {
            btnFlash.Enabled = false;
            btnExit.Enabled = false;
            btnFlash.Text = "Is Flashing";
          
            flash(5);

            btnFlash.Text = "Flashing LED2+3";
            btnExit.Enabled = true;
            btnFlash.Enabled = true;
        }


        /// <summary>
        /// Sends 1 when checked and 0 otherwise. Changes made before the interface object exists
        /// are ignored rather than sent.
        /// </summary>
        private void checkBoxLED1_CheckedChanged(Object sender, EventArgs e)
        {
            if (led1 == null) return;
            if (checkBoxLED1.CheckState == CheckState.Checked) led1.write(1); else led1.write(0);
        }

        private void checkBoxLED2_CheckedChanged(Object sender, EventArgs e)
        {
            if (led2 == null) return;
            if (checkBoxLED2.CheckState == CheckState.Checked) led2.write(1); else led2.write(0);
        }

        private void checkBoxLED3_CheckedChanged(Object sender, EventArgs e)
        {
            if (led3 == null) return;
            if (checkBoxLED3.CheckState == CheckState.Checked) led3.write(1); else led3.write(0);
        }

        private void btnAnalog_Click(object sender, EventArgs e)
        {
            // Writes a 0.75 fraction of full scale and reads both channels back; the results are
            // discarded. Nothing is sent while the analog objects are null, as after a failed
            // load.
            if (analogOut == null || analogIn == null) return;
            analogOut.write((float)0.75);
            double voltOut = analogOut.read();
            double voltIn = analogIn.read();

        }

        /// <summary>
        /// The value is divided by 10, so with the track bar's default 0 to 10 range a value of 7
        /// writes 0.7. The read is computed before the null check but is only sent after it.
        /// </summary>
        private void trackBarAnalogOut_ValueChanged(object sender, EventArgs e)
        {
            float value = trackBarAnalogOut.Value;
            float voltage = value / (float)10.0;
            if (analogOut == null || analogIn == null) return;
            analogOut.write(voltage);

            // The input reading is scaled by 3.3 and shown with three decimals; for example, a
            // reading of 0.5 displays as 1.650.
            double voltagein = analogIn.read() * 3.3f;
            textBoxVoltage.Text = String.Format("{0:0.000}", Math.Round(voltagein, 3));

        }

        private void btnPWM_Click(object sender, EventArgs e)
        {
            try
            {
                // Ramps up through roughly 0.0 to 0.5, then down from 0.7 in 0.1 steps. Float
                // rounding decides whether the step near zero runs, so the final 0.0 write makes
                // sure the output ends off. There is no delay between writes, so the ramp's speed
                // comes only from the RPC round trips.
                for (float f = 0.0f; f < 0.6f; f += 0.1f) pwmOut.write(f);
                for (float f = 0.7f; f >= 0.0; f -= 0.1f) pwmOut.write(f);
                pwmOut.write(0.0);
            }
            catch (NullReferenceException nullRefExc)
            {
                Debug.Print("No Reference: " + nullRefExc.Message);

            }
        }

        private void timerRPC_Tick(object sender, EventArgs e)
        {
            // Skips ticks that arrive before the load handler has created the connection.
            if (mbedHTTP!=null) { 
                if (mbedHTTP.IsAlive) { 
                    // Reset is enabled only while the connection reports it is down.
                    btnReset.Enabled = false;
                    labelAnswer.Text = mbedHTTP.StatusMessage;
                }
                else {
                    btnReset.Enabled = true;
                    labelAnswer.Text = mbedHTTP.StatusMessage;
                }
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Setting IsAlive to true is the reset request; mbedHTTP is dereferenced without a
            // null check. A board that was unreachable at load gets its mbed and interface
            // objects now.
            mbedHTTP.IsAlive = true;
            // Rerunning the load handler creates a new HTTPRPC and reassigns every interface
            // field.
            if (mbed == null) mbedRCPTest_Load(sender, e);
        }






    }



}

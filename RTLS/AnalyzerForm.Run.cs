/*
 * Handles the floor-map side of the form and starts a monitoring run. Clicks on map 3 add receiver
 * or beacon icons and record their offsets, and the open-map buttons load floor images. The Run
 * handler checks that the selected floor has receivers and sizes per-tag state from the INI tag
 * count. It then opens each checked serial port with its own poll thread, starts a Modbus TCP
 * slave when checkflag is set, and fills the tag grids. It also publishes receiver positions into
 * input registers and builds the router groups. The update helpers bring results from worker
 * threads back onto the UI thread with Invoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;


using Modbus.Device;
using LoggerCSharp;
using RTLS.Properties;



namespace RTLS
{
	public partial class AnalyzerForm : Form
	{
		
		
		/// <summary>
		/// This places the next receiver on map 3, floor index 2, as the other maps do.
		/// </summary>
		void Map3_MouseDown(object sender, MouseEventArgs e)
		{
			
			 	// Clicks do nothing until an image is loaded into map 3, so icons are only ever
			 	// placed over a floor picture.
			 	if(pictureBox3.Image != null)
	    		{
			
				   //光標位置就是滑鼠位置
				 	if(placeyet)
		    		{
						// Once the receiver count reaches MaxRouter, the click is ignored without
						// any message.
						if(totalReceiver >= MaxRouter){
							
							return;
						}
				    	
				    	
				    	//檢查是否和附近的接收器重疊
				    	for(int i = 0; i < totalReceiver; i++){
				    		
				    		
				    		//	同層已有Routers存在時, 才檢查
				    		if( totalReceiver == 0)  break;
				    		
				    		// Px/Py hold the click point minus 50, so this rejects a click within
				    		// 50 px, exclusive, in both axes of an earlier receiver's click. For
				    		// example, an earlier click at (200,200) stores (150,150). A click at
				    		// (240,180) is refused, while one at (250,200) is accepted. Every
				    		// earlier receiver is tested, whatever its P_Layers value.
				    		if((e.X > Px[i] && e.X < (Px[i]+100)) && 
				    		   (e.Y > Py[i] && e.Y < (Py[i]+100))){
						// A lan_i of 0 selects the Chinese text and any other value the English
						// one, the same switch used for every message here. The receiver index
						// shown is zero-based.
						if(lan_i==0){
					    	MessageBox.Show("離Router" + i + "號太近");
						
						} else {
					    		MessageBox.Show("Too close to Router["+i+"]");
						}
				    			return;
				    		}
				    		
				    	}
				    	
				    	pixRArray[totalReceiver] = new PictureBox();
				    	
				    	// This corner of a 100 px square is reused by the overlap test, the group
				    	// marker position and the exported register coordinates, which add the 50
				    	// back.
				    	Px[totalReceiver] = e.X-50;
				    	Py[totalReceiver] = e.Y-50;
				    	// Floor index 2 ties this receiver to map 3, and Run searches P_Layers for
				    	// the selected floor's index.
				    	P_Layers[totalReceiver] = 2;
				    	
					// The 50x50 icon is centred on the click, hence the offset of 25 rather than
					// 50.
					pixRArray[totalReceiver].Location = new System.Drawing.Point(e.X-25, e.Y-25);
					
					
						int posX = e.X;
				    	// Shows the click coordinates every time a receiver is placed.
				    	MessageBox.Show(posX.ToString() + ", " + e.Y.ToString());
					
							
					pixRArray[totalReceiver].Size = new System.Drawing.Size(50, 50);
			      		pixRArray[totalReceiver].Name = "pic" + totalReceiver;
			      		// Receivers 0 to 10 get signal1 to signal11. From index 11 on, the default
			      		// branch leaves Image unset, so the icon box stays empty.
			      		switch(totalReceiver)
						{
							case 0: pixRArray[totalReceiver].Image = Resources.signal1; break;
							case 1: pixRArray[totalReceiver].Image = Resources.signal2; break;
							case 2: pixRArray[totalReceiver].Image = Resources.signal3; break;
							case 3: pixRArray[totalReceiver].Image = Resources.signal4; break;
							case 4: pixRArray[totalReceiver].Image = Resources.signal5; break;
							case 5: pixRArray[totalReceiver].Image = Resources.signal6; break;
							case 6: pixRArray[totalReceiver].Image = Resources.signal7; break;
							case 7: pixRArray[totalReceiver].Image = Resources.signal8; break;
							case 8: pixRArray[totalReceiver].Image = Resources.signal9; break;
							case 9: pixRArray[totalReceiver].Image = Resources.signal10; break;
							case 10: pixRArray[totalReceiver].Image = Resources.signal11; break;
							default : break;
							
						}
			      		pixRArray[totalReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
			      		pixRArray[totalReceiver].BackColor=System.Drawing.Color.Transparent;
			      		// With pictureBox3 as parent, Location is relative to the map and the
			      		// transparent background shows the map through.
			      		pixRArray[totalReceiver].Parent = this.pictureBox3; 
			      		pixRArray[totalReceiver].BringToFront(); 
			      		pixRArray[totalReceiver].Click += new EventHandler(pic_Click);

			      		// Each receiver also gets a RouterInfo whose marker sits at the click
			      		// point (Px+50, Py+50) and starts in group 1. groupNum is 1-based because
			      		// Run indexes groupinfo with groupNum-1.
			      		routerinfo[totalReceiver] = new RouterInfo();
			      		routerinfo[totalReceiver].pixGArray = new PictureBox();
			      		routerinfo[totalReceiver].pixGArray.Location = new System.Drawing.Point(Px[totalReceiver] + 50, Py[totalReceiver] + 50);
			      		// The zero size does not last, since AutoSize is set next and resizes the
			      		// box to Group_Image[0].
			      		routerinfo[totalReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);
			      		routerinfo[totalReceiver].pixGArray.Image = Group_Image[0];
			      		routerinfo[totalReceiver].groupNum = 1;
			      		routerinfo[totalReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
			      		routerinfo[totalReceiver].pixGArray.BackColor = Color.Transparent;
			      		SetPictureBoxTransparent(routerinfo[totalReceiver].pixGArray, routerinfo[totalReceiver].pixGArray.Image);
			      		pictureBox3.Controls.Add(routerinfo[totalReceiver].pixGArray);
			      		routerinfo[totalReceiver].pixGArray.BringToFront();
			      		// The marker's visibility follows puzzyet as it stands at the moment of
			      		// placing.
			      		routerinfo[totalReceiver].pixGArray.Visible = puzzyet;
			      		
			      		// 目前總放置的Routers數
			      		totalReceiver++; 
				}
				
	
		    		
		    	
				/* BEACON SET*/
		    	if(beaconyet)
		    	{
		    		
						// Only one beacon can be placed on map 3. The flag is set after the first
						// placement and is not cleared in this method.
						if(_Map3_beaconyet==true)  //限制
			    			return;
		    		
			    		//檢查是否和附近的Routers重疊
			    	for(int i = 0; i < totalBeacon; i++){
			    		
				    	//	同層已有Routers存在時, 才檢查
				    		if(totalBeacon == 0 ) 
				    			break;
				    		
				    		// Beacons are tested only against other beacons, with the same 100 px
				    		// window on PBx/PBy. The message text still refers to routers.
				    		if((e.X > PBx[i] && e.X < (PBx[i]+100)) && 
				    		   (e.Y > PBy[i] && e.Y < (PBy[i]+100))){
						if(lan_i==0){
					    		MessageBox.Show("離Router" + i + "號太近");
						
						} else {
					    		MessageBox.Show("Too close to Router["+i+"]");
						}
				    			return;
				    		}
			    	}
				    	
			    	
				    	// Beacon boxes get no image and no click handler, so only their
				    	// transparent background is added to the map.
				    	pixBArray[totalBeacon] = new PictureBox();
				    	
				    	PBx[totalBeacon] = e.X-50;
				    	PBy[totalBeacon] = e.Y-50;
				    	
					pixBArray[totalBeacon].Location = new System.Drawing.Point(e.X-25, e.Y-25);
					
					
						int posX = e.X;
				    	MessageBox.Show(posX.ToString() + ", " + e.Y.ToString());
					
							
					pixBArray[totalBeacon].Size = new System.Drawing.Size(50, 50);
			      		pixBArray[totalBeacon].Name = "pib" + totalBeacon;
 						pixBArray[totalBeacon].Image = null;

			      		
			      		pixBArray[totalBeacon].SizeMode = PictureBoxSizeMode.StretchImage;
			      		pixBArray[totalBeacon].BackColor=System.Drawing.Color.Transparent;
			      		pixBArray[totalBeacon].Parent = this.pictureBox3; 
			      		pixBArray[totalBeacon].BringToFront(); 
			      		
			      		// 目前總放置的Beacons數
			      		totalBeacon++; 
			      		
			      		
			      		// 該樓層	限制
			      		_Map3_beaconyet = true;
				}
		    	
	    		}
			
		}
		
		void btn_OpenMap1_Click(object sender, EventArgs e)
		{
			  // Each Filter string has a display part and a pattern part separated by '|'.
			  OpenFileDialog ofgMap1 = new OpenFileDialog();
			  if(lan_i==0){
			  ofgMap1.Filter = "所有圖檔(*bmp;*.jpeg;*.jpg;*.gif;*.png;*.emf;*.wmf)"+
			  		           "  |*bmp;*.jpeg;*.jpg;*.gif;*.png;*.emf;*.wmf";
			  } else {
			  ofgMap1.Filter = "All Images(*bmp;*.jpeg;*.jpg;*.gif;*.png;*.emf;*.wmf)"+
			  		           "  |*bmp;*.jpeg;*.jpg;*.gif;*.png;*.emf;*.wmf";
			  
			  }
  			//將路徑設定為exe當下路徑
  			string defaultPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
  			//取0的路徑
  			string path0 = defaultPath.Substring(defaultPath.IndexOf(":")+2);
  			//設定為0的路徑
  			ofgMap1.InitialDirectory  = @path0;
  			// This runs before ShowDialog, so it reads the dialog's FileName before the user has
  			// picked anything.
  			pictureBox1.ImageLocation = ofgMap1.FileName;
			if (ofgMap1.ShowDialog() == DialogResult.OK)
			{
           		try {
			   // This assigns the form's image member, whereas maps 2 and 3 load into a local
			   // Bitmap.
			   image= new Bitmap(ofgMap1.FileName);
			 } catch (Exception) {
			    	//檔案路徑有錯誤，或是檔案已被移走，這時會丟出錯誤
			    	return;
			  }
			  	
			      // With AutoSize the box takes the bitmap's pixel size, so mouse coordinates on
			      // the map are image pixel coordinates.
			      pictureBox1.SizeMode=PictureBoxSizeMode.AutoSize;//設定為圖檔大小
			      // The map it replaces is released, with the lock on its file.
			      if (pictureBox1.Image != null) pictureBox1.Image.Dispose();
			      pictureBox1.Image=image;
			}
		}
		void btn_OpenMap2_Click(object sender, EventArgs e)
		{
			    	// No Filter is set here, so the dialog lists every file, and only the Bitmap
			    	// constructor screens out non-images.
			    	OpenFileDialog ofgMap2 = new OpenFileDialog();
  			//將路徑設定為exe當下路徑
  			string defaultPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
  			//取0的路徑
  			string path0 = defaultPath.Substring(defaultPath.IndexOf(":")+2);
  			//設定為0的路徑
  			ofgMap2.InitialDirectory  = @path0;
  			pictureBox2.ImageLocation = ofgMap2.FileName;
			if (ofgMap2.ShowDialog() == DialogResult.OK){
			    	Bitmap image;
			    	// A file that is not an image leaves the map as it was, as on map 1.
			    	try { image= new Bitmap(ofgMap2.FileName); } catch (Exception) { return; }
			           pictureBox2.SizeMode=PictureBoxSizeMode.AutoSize;//設定為圖檔大小
			           if (pictureBox2.Image != null) pictureBox2.Image.Dispose();
			           pictureBox2.Image=image;
			}
		}
		
		void btn_OpenMap3_Click(object sender, EventArgs e)
		{
			    	// Map 3 is the map that Map3_MouseDown places receivers and beacons on.
			    	OpenFileDialog ofgMap3 = new OpenFileDialog();
  			//將路徑設定為exe當下路徑
  			string defaultPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
  			//取0的路徑
  			string path0 = defaultPath.Substring(defaultPath.IndexOf(":")+2);
  			//設定為0的路徑
  			ofgMap3.InitialDirectory  = @path0;
  			pictureBox3.ImageLocation = ofgMap3.FileName;
			if (ofgMap3.ShowDialog() == DialogResult.OK){
			    	Bitmap image;
			    	// A file that is not an image leaves the map as it was, as on map 1.
			    	try { image= new Bitmap(ofgMap3.FileName); } catch (Exception) { return; }
			           pictureBox3.SizeMode=PictureBoxSizeMode.AutoSize;//設定為圖檔大小
			           if (pictureBox3.Image != null) pictureBox3.Image.Dispose();
			           pictureBox3.Image=image;
			}
		}
		
		void btn_Run_Click(object sender, EventArgs e)
		{
			
			// This flag is cleared before any check, so an early return below still leaves it
			// false.
			analyzer_stop = false;
			
				// Floor indices 0, 1 and 2 match P_Layers values 0, 1 and 2, searched over the
				// first totalReceiver entries only. For example, with receivers only on map 3
				// (layer 2) and index 0 selected, IndexOf returns -1 and Run stops. Other indices
				// skip the check.
				int ret = floorsNum.SelectedIndex;
			
				if(ret==0){
					if(Array.IndexOf(P_Layers, 0, 0, totalReceiver) < 0){
						
						MessageBox.Show("Please place routers.");	
						return;
					}
				
				} else if(ret==1){
					
					if(Array.IndexOf(P_Layers, 1, 0, totalReceiver) < 0){
						
						
						MessageBox.Show("Please place routers on 2F.");	
						return;
					}
				} else if(ret==2){
					
					if(Array.IndexOf(P_Layers, 2, 0, totalReceiver) < 0){
						
						MessageBox.Show("Please place routers on 3F.");	
						return;
					}
				}
				
			// With the default of 0, every per-tag array below is empty and the tag loops do
			// nothing. A non-numeric value makes int.Parse throw a FormatException.
			MaxTag = int.Parse(SetAPI.GetINI("TagSet", "TotalTags", "0", targetPath));
			for(int i = 0; i < MaxTag; i++){
				// Each tag gets one slot per placed receiver. The outer array is not created here,
				// so it must already have at least MaxTag entries.
				Maxfive_rssipos[i] = new UInt16[totalReceiver];
			}
				
			for(int i = 0; i < MaxGroup; i++){
				groupinfo[i] = new GroupInfo();
			}
			
			// These arrays are recreated on every Run, so per-tag state from a previous run is
			// dropped. TimeOutCount is sized by MaxRouter, not by MaxTag.
			BuzzWaitThread = new System.Threading.Thread[MaxTag];
			TagTimerThread = new System.Threading.Thread[MaxTag];
			alarmStatus = new bool[MaxTag];
			peoLabel = new System.Windows.Forms.Label[MaxTag];
			peoArray = new PictureBox[MaxTag];
			TimeOutCount = new int[MaxRouter];
			floorIdentify = new Int16[MaxTag];
			nodeinfo = new NodeInfo[MaxTag];
			buzzEnable = new bool[MaxTag];
			buzzCount = new UInt16[MaxTag];
			TagTimerEnable = new bool[MaxTag];	
			current_nodeinfo = new NodeInfo[MaxTag];
			
			// past_nodeinfo holds pastInfo rows of MaxTag entries each. Its outer array must
			// already hold pastInfo slots.
			for(int j = 0; j < pastInfo; j++)
			{
				past_nodeinfo[j] = new NodeInfo[MaxTag];
				for(int k = 0; k < MaxTag; k++)
				{
					past_nodeinfo[j][k] = new NodeInfo();
				}
			}
			
			for(int i=0; i < MaxTag; i++)
			{
				nodeinfo[i] = new NodeInfo();
				current_nodeinfo[i] = new NodeInfo();
				peoLabel[i] = new Label();
				maxRSSI_value[i] = new int[3];
				maxRSSI_pos[i] = new UInt16[3];
		    		PxPoint[i] = new Int32[90];
		    		PyPoint[i] = new Int32[90];

			}	
			 
			string initag_str = "";
			
			// Each checked entry gets its own SerialPort at 115200 baud, 8 data bits, no parity
			// and one stop bit. The serialPort and master fields are overwritten on each pass, so
			// after the loop they refer to the last port opened. An open failure returns from Run
			// at once, and ports and threads already started for earlier entries stay as they are.
			for(int c = 0; c < form_config.list_com.Length; c++)
			{
			if(!form_config.list_com[c].chked) continue;
			comPoll[c] = new COMPoll();
			comPoll[c].serialPort = new SerialPort();
			comPoll[c].p_start_index = form_config.list_com[c].p_start_index;
			comPoll[c].p_end_index = form_config.list_com[c].p_end_index;
			serialPort = comPoll[c].serialPort;
			serialPort.PortName = form_config.list_com[c].portName;
			
			serialPort.BaudRate = 115200;
			serialPort.DataBits = 8;
			serialPort.Parity = Parity.None;
			serialPort.StopBits = StopBits.One;
			
			try
			{
				serialPort.Open();
				
				//create a modbus master
				master = ModbusSerialMaster.CreateRtu(serialPort);
				if(lan_i==0){
				MessageBox.Show( DateTime.Now.ToString()+" =>Open "+ serialPort.PortName+" sucessfully!\r\n");
				} else {
				MessageBox.Show( DateTime.Now.ToString()+" =>Open "+ serialPort.PortName+"!\r\n");
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error: " + ex.Message);
				return;
			}
	
			// Both flags are set before Start, so they are already true when the poll thread
			// begins.
			comPoll[c].cleanbuf_flag = true;
			

			comPoll[c].polltask_flag = true; 
			PollThread = new System.Threading.Thread(TimerPollTask);
			// The entry index travels as the thread argument, and PollThread keeps only the most
			// recent thread.
			PollThread.Start(c);
			}
				
			//網路
			
			// create new TCP listener against the local ip and port 
			IPHostEntry localHost = Dns.GetHostEntry(Dns.GetHostName()); 

			// The first IPv4 address of the host is used. If none is found, slaveTcpListener keeps
			// whatever value it already had.
			foreach (IPAddress localIp in localHost.AddressList) { 
				if (localIp.AddressFamily == AddressFamily.InterNetwork)    
				{     
					slaveTcpListener = new TcpListener(localIp, port); 
					break;    
					} 
			} 
			
			if(checkflag)//enable network
			{		
				// The listener and slave start only when checkflag is already set, and checkflag
				// is set to true further down regardless.
				slaveTcpListener.Start(); 
		
				slaveID = (Byte)1;
				
				
				// create modbus slave 
				slave = ModbusTcpSlave.CreateTcp(slaveID, slaveTcpListener); 
				// Both handlers are attached before Listen, so the first requests already raise
				// them.
				slave.DataStore = Modbus.Data.DataStoreFactory.CreateDefaultDataStore();
				slave.ModbusSlaveRequestReceived += Modbus_Request_Event;
				slave.DataStore.DataStoreWrittenTo += Modbus_DataStoreWriteTo;
				//listen		
				slave.Listen(); 
				
				
				}
		
		
		
			Settings.Enabled = false;
			Config.Enabled = false;
	    		
	    			string initag_str1="";
		    		//設定人員初始資訊
		    		TagsList.Rows.Clear();
		    		tagslist_sn.Rows.Clear();
		    		calendarList.Rows.Clear();
		    		// After clearing, row i of each of the three grids stands for tag i.
		    		for(int i = 0; i < MaxTag; i++)
		    		{
						TagsList.Rows.Add();
						calendarList.Rows.Add();
						tagslist_sn.Rows.Add();
						// Each TagNo entry is read as "TID,name". For example, "0A1F,Door" yields
						// TID text 0A1F, name Door, and nodeinfo TID 0x0A1F = 2591. An entry
						// without a comma leaves the row with only its number and allocates no
						// arrays for that tag.
						initag_str = SetAPI.GetINI("TagSet", "TagNo"+(i+1), "1, ", targetPath);	
						
						TagsList["No_r", TagsList.Rows.Count-1].Value = (i+1).ToString();//編號;
						calendarList["No_t", calendarList.Rows.Count-1].Value = (i+1).ToString();//編號;
											
						// 設定標籤初始值   	
						if (initag_str.IndexOf(",") != -1)
						{
							string[] tmp_TidName = initag_str.Split(new char[] { ',' });			
							TagsList["TID_r", TagsList.Rows.Count-1].Value = tmp_TidName[0];
							TagsList["Descrption_r", TagsList.Rows.Count-1].Value = tmp_TidName[1];
			    				TagsList["Type_r", TagsList.Rows.Count-1].Value = SetAPI.GetINI("TagType", "TagNo"+(i+1), "--", targetPath);

							calendarList["Name_t", calendarList.Rows.Count-1].Value = tmp_TidName[1];
						    	calendarList["ID_t", calendarList.Rows.Count-1].Value = tmp_TidName[0];
						    	calendarList["Type_t", calendarList.Rows.Count-1].Value = TagsList["Type_r", TagsList.Rows.Count-1].Value;
						    	
						    	initag_str1 = SetAPI.GetINI("TagTiming", "TagNo"+(i+1), "N", targetPath);
						    	
			    		
			    			// Any value other than Y or N leaves the flag at false, its value in
			    			// the new array.
			    			if(initag_str1 == "Y") TagTimerEnable[i] = true; 
			    			else if(initag_str1 == "N") TagTimerEnable[i] = false; 

							
						
			    			calendarList["TimerEn_t", calendarList.Rows.Count-1].Value = TagTimerEnable[i];
						                             		

						 // The TID is parsed as hexadecimal, so text that is not hex throws a
						 // FormatException out of Run.
						 nodeinfo[i].TID = Convert.ToUInt16(tmp_TidName[0], 16);
			    			nodeinfo[i].sn = new UInt16[totalReceiver];
			    			nodeinfo[i].rssi = new Int32[totalReceiver];
			    			nodeinfo[i].power = new UInt16[totalReceiver];
			    			nodeinfo[i].alarm = new UInt16[totalReceiver];
			    			
			    			current_nodeinfo[i].sn = new UInt16[totalReceiver];
			    			current_nodeinfo[i].rssi = new Int32[totalReceiver];
			    			current_nodeinfo[i].power = new UInt16[totalReceiver];
			    			current_nodeinfo[i].alarm = new UInt16[totalReceiver];

			    			for(int j = 0; j < pastInfo; j++)
			    			{
			    				past_nodeinfo[j][i].sn = new UInt16[totalReceiver];
			    				past_nodeinfo[j][i].rssi = new Int32[totalReceiver];
			    				past_nodeinfo[j][i].power = new UInt16[totalReceiver];
			    				past_nodeinfo[j][i].alarm = new UInt16[totalReceiver];

			    			}
		    			}

		    			}//for 
		    			

		    			
		    			// Every tag whose timing flag is on has it switched off, the grid checkbox
		    			// updated to match and its In/Out cells cleared.
		    			for(int i = 0; i < MaxTag; i++)
		    			{
			    			if(TagTimerEnable[i]==true)
			    			{	
								TagTimerEnable[i] = false;
								calendarList["TimerEn_t", i].Value = TagTimerEnable[i];		
								calendarList["In_t", i].Value = "";	
								calendarList["Out_t", i].Value = "";		
								
							}
						}
						for(int i = 0; i < MaxTag; i++){
							
							if( TagTimerEnable[i] == true){
								
								TagTimerThread[i] = new System.Threading.Thread(TagTimerTask);
								TagTimerThread[i].Start(i);
							}
								
						}
						
						
						// Column 1 is left editable, and columns 0 and 2 to 5 become read-only.
						calendarList.Columns[0].ReadOnly = true;
						calendarList.Columns[2].ReadOnly = true;
						calendarList.Columns[3].ReadOnly = true;
						calendarList.Columns[4].ReadOnly = true;
						calendarList.Columns[5].ReadOnly = true;
						
						if(MaxTag != 0)
	    							TagsList.Rows[0].Selected = true;
		    			
		    			for(int i = 0; i < totalReceiver; i++)
		    			{	
						// A zero bound counts as unset, and the bounds are not reset here, so
						// values from an earlier run carry over. For example, Px of {150, 40, 300}
						// starting from 0 gives minPx 40 and MaxPx 300.
						if(Px[i] <= minPx || minPx == 0)
			  		    		 minPx = Px[i];
			 			   if(Px[i] >= MaxPx || MaxPx == 0)
			  		    		 MaxPx = Px[i];	
			  			   if(Py[i] <= minPy || minPy == 0)
							     minPy = Py[i];			  	    
			  			   if(Py[i] >= MaxPy || MaxPy == 0)
							     MaxPy = Py[i];			  	    
			   					 
			  	}
		    			
		    			//network
		    				   slave.DataStore.InputRegisters[801] = (ushort)(numRouterprograming*256);	
		    					
						   // Register 801 holds numRouterprograming in its high byte, and 1001
						   // holds the receiver count. Each receiver's click point follows as an
						   // (x, y) pair, so receiver 2 at (320,180) writes 320 to 1006 and 180 to
						   // 1007. MaxTag goes to 1201.
						   slave.DataStore.InputRegisters[1001] = (ushort)totalReceiver;


	
					    for(int i = 0; i < totalReceiver; i++)  	
					    {  
					      	slave.DataStore.InputRegisters[1001+i*2+1] = (ushort)(Px[i]+50);
					      	slave.DataStore.InputRegisters[1001+i*2+2] = (ushort)(Py[i]+50);
						}
					    
					      	slave.DataStore.InputRegisters[1201] = (ushort)(MaxTag);
						
							_Record.WriteLog("TCP return OK!!\r\n");	
						
							// Clearing placeyet stops Map3_MouseDown from adding receivers while
							// the run is active.
							placeyet = false;

							btn_OpenMap1.Enabled = false;
							btn_run.Enabled = false;	

							btn_stop.Enabled = true;
							
							timer_scan.Enabled=true;
							// Modbus_DataStoreWriteTo ignores writes until this flag is true.
							checkflag = true;

							btn_placement.Enabled = false;
							btn_cancelset.Enabled = false;	

							TagsList.ClearSelection();
							focusIndex = 0;
							
							analyzer_status.Text=language[lan_i, 13];
							analyzer_status.BackColor = Color.FromArgb(0xC0,0xFF,0xC0);//綠色

							
							for(int i = 0 ; i < totalReceiver ; i++)
							{
								// groupinfo was recreated at the start of Run, so sizes start
								// fresh, and groupNum must lie between 1 and MaxGroup.
								groupinfo[routerinfo[i].groupNum - 1].size++;
							}
							
							for(int i = 0 ; i < MaxGroup ; i++)
							{
								groupinfo[i].groupOfRouter = new UInt16[groupinfo[i].size];
							
							}
							int index = 0;
							
							// Receivers are stored 1-based in placement order. For example, groups
							// 1, 2, 1 for receivers 0, 1, 2 give group 0 the list {1, 3} and group
							// 1 the list {2}.
							for(int i = 0; i < totalReceiver; i++)
							{

								
								index = groupinfo[routerinfo[i].groupNum - 1].index;
							
								groupinfo[routerinfo[i].groupNum - 1].groupOfRouter[index] = (UInt16)(i + 1);
								
								groupinfo[routerinfo[i].groupNum - 1].index++;
								
							}
							
							// check_sn_update starts last, after every array it could read has
							// been filled.
							new System.Threading.Thread(check_sn_update).Start();
		    			
		}
		
		
			void Modbus_Request_Event(object sender, ModbusSlaveRequestEventArgs e)
	    		{
	    			Byte functionCode = e.Message.FunctionCode;
	    			
	    			byte[] frame = e.Message.MessageFrame;
	    			
	    			// The bytes are swapped so that BitConverter, on a little-endian machine,
	    			// reads each pair big-endian. For example, frame[2]=0x00 and frame[3]=0x05
	    			// give 5.
	    			byte[] tagSlaveID_byte = {frame[3], frame[2]};
	    			byte[] registerAddress_byte = {frame[5], frame[4]};//modbus register address	
	    		
	    			Int16 tagSlaveID = System.BitConverter.ToInt16(tagSlaveID_byte, 0);
	    			Int16 registerAddress = System.BitConverter.ToInt16(registerAddress_byte, 0);
	    			
	    		}
		
		
			void Modbus_DataStoreWriteTo(object sender, Modbus.Data.DataStoreEventArgs e)
	    		{
	    			// Writes are ignored until Run has set checkflag, and only holding-register
	    			// writes go on to the copy.
	    			if(checkflag == false)
	    				return;
	    			
	    			if(e.ModbusDataType != Modbus.Data.ModbusDataType.HoldingRegister)
	    				return;
	    			
	    			//如果是write, 同步dataStore.HoldingRegisters區塊
	    			if(slave.DataStore.HoldingRegisters[1] >= 4) 
	    			{
			    		ushort[] data = new ushort[e.Data.B.Count];
			    		  for (int i = 0; i < e.Data.B.Count; i++)
						data[i] = e.Data.B[i];
				}
					    	
	    		}
		
		//******************Update methods*********************
	   	void RSSIUpdate(int RouterNum, int data)
		{	if(this.InvokeRequired)
			{
		    		// Invoke runs this same method on the UI thread with the same arguments and
		    		// blocks the caller until it finishes.
		    		this.Invoke(new UpdateRSSIDelegate(RSSIUpdate), new object[]{RouterNum, data});
		    		return;
			}
			
			// Only routers 1 to 4 have labels, so any other number changes nothing. A value of
			// -999 is shown as "--".
			switch(RouterNum)
			{
				case 1:
				{
					if(data == -999)
						R1_RSSIstr.Text = "--";
					else
						R1_RSSIstr.Text = string.Format("{0}",data);
					break;
				}	
				case 2:
				{
					if(data == -999)
						R2_RSSIstr.Text = "--";
					else
						R2_RSSIstr.Text = string.Format("{0}",data);
					break;
				}	
				case 3:
				{
					if(data == -999)
						R3_RSSIstr.Text = "--";
					else
						R3_RSSIstr.Text = string.Format("{0}",data);
					break;
				}	
				case 4:
				{
					if(data == -999)
						R4_RSSIstr.Text = "--";
					else
						R4_RSSIstr.Text = string.Format("{0}",data);
					break;
				}
			}
			
			
		}
	     	void UpdateTagCell(bool isTimeout, int pos)
		{
			    	if(this.InvokeRequired)
			    	{
			       		this.Invoke(new UpdateTagCellDelegate(UpdateTagCell), new object[]{isTimeout, pos});
			       		return;
			    	}
			    	// Clearing Selected keeps the selection highlight from hiding the red or
			    	// green-yellow row colour. pos is the tag's row index.
			    	if(isTimeout){

			    		TagsList.Rows[pos].DefaultCellStyle.BackColor = Color.Red;
			    		TagsList.Rows[pos].Selected = false;//當選擇一個項目時,取消反白
			    		
			    	} else {
			    			
			    		TagsList.Rows[pos].DefaultCellStyle.BackColor = Color.GreenYellow;
			    		TagsList.Rows[pos].Selected = false;//當選擇一個項目時,取消反白			    			
			    	}
		}
		
		void UpdateCalendarCell(int col_pos, int row_pos, string str)
		{
			if(this.InvokeRequired)
			{
					this.Invoke(new UpdateCalendarCellDelegate(UpdateCalendarCell), new object[]{col_pos, row_pos, str});
					return;
			}
				
				// The DataGridView indexer takes the column first, then the row.
				calendarList[col_pos, row_pos].Value = str;
		}
		
	}
	
	
}

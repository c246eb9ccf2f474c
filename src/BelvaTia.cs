/*
 * Runs as a Windows service that reads database and hub settings from a startup file, resolves a
 * client id from the database, then holds a SignalR hub connection open and answers text requests
 * that arrive over it. OnStart launches one background thread that, in order, waits for the
 * database (getsqldata), opens the hub connection (sendreceivedata) and then polls the connection
 * state every 30 seconds for as long as the thread runs. Each "RecMsg" message from the hub goes
 * to senddata, which picks a report builder by the message code, serializes its result into a
 * response envelope and sends it back to the hub. The report builders are independent
 * query-and-shape methods over point-of-sale and front-office tables, each reading through
 * global.GetDataset. The connection, the starting flag and the values in global are shared by the
 * thread, the hub callbacks and the reconnect paths, so global.clientid must be resolved before
 * the first connection is built because it is part of the hub URL.
 */
using System.ServiceProcess;
using System;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Collections;
using System.Drawing;
using System.Reflection;
using Newtonsoft.Json;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using BelvaTia.Model;
using SmartService.Model;
namespace SmartService
{
    /// <summary>
    /// Service class whose instance carries the hub connection and reconnect state; all request
    /// handling and report building are instance methods, so the hub callbacks and the background
    /// thread work on the same fields.
    /// </summary>
    public class SmartService : ServiceBase
    {
        /// <summary>
        /// Replaced with a new connection object on each successful pass through sendreceivedata;
        /// read by checkconnectionstate, by senddata when replying, and by the reconnect guard.
        /// </summary>
        HubConnection Connection { get; set; }
        /// <summary>
        /// Default hub address, replaced when the startup file has a sixth line; sendreceivedata
        /// appends the client id to it as the username query value.
        /// </summary>
        string ServerURI = "https://hub.example/notificationhub";
        /// <summary>
        /// Background thread started in OnStart that runs the startup sequence and then the endless
        /// poll loop; OnStop aborts it.
        /// </summary>
        private Thread check;
        /// <summary>
        /// Reconnect guard: set under the lock in sendreceivedata so only one connection attempt
        /// runs at a time, and cleared once that attempt ends, whether by success, logged failure
        /// or the retry path.
        /// </summary>
        private bool starting = false;
        /// <summary>
        /// Created in InitializeComponent and given its source and log names in OnStart; used only
        /// when writelog cannot write its file.
        /// </summary>
        private System.Diagnostics.EventLog eventLog1;
        /// <summary>
        /// Stays null unless assigned elsewhere, in which case Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Only runs InitializeComponent, so eventLog1 exists before OnStart assigns its source and
        /// log names.
        /// </summary>
        public SmartService()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Appends one timestamped line to a log file that changes every day: the file name is
        /// "BelvaTia" followed by the current day, month and four-digit year, so all messages of
        /// one calendar day share a file under apppath + "/Doc". Any exception, such as a missing
        /// Doc folder or a locked file, is caught and written to the Windows event log instead, so
        /// callers are never interrupted by logging.
        /// </summary>
        private void writelog(string msg)
        {
            try
            {
                // The second argument true opens the file for appending and creates it on the
                // first write of the day; the using block closes the file after each message so
                // later calls can reopen it.
                using (StreamWriter logfile = new StreamWriter(global.apppath + "/Doc/BelvaTia" + System.DateTime.Now.ToString("ddMMyyyy") + ".txt", true))
                {
                    logfile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " " + msg);
                }
            }
            catch (Exception e)
            {
                // Fallback channel; it relies on OnStart having set the event log source and log
                // names first.
                eventLog1.WriteEntry(e.Message.ToString() + " on Writelog");
            }
        }
        /// <summary>
        /// The Conditional attribute removes every call to this method at compile time unless the
        /// DEBUG_SERVICE symbol is defined, so a normal build never stops at the breakpoint.
        /// </summary>
        [Conditional("DEBUG_SERVICE")]
        private static void DebugMode()
        {
            // Breaks into an attached debugger, or prompts to attach one, so service start-up can
            // be stepped through.
            Debugger.Break();
        }
        /// <summary>
        /// Blocks the calling thread until one read of POS_COMP succeeds, retrying every 5 seconds
        /// and logging each failure. Because the check thread calls this first, no hub connection
        /// is attempted until the database answers and the client id is known.
        /// </summary>
        private void getsqldata(string server, string database, string uid, string pass)
        {
            // Loop exit happens only through the return after a successful query; a database that
            // never answers keeps the thread here indefinitely.
            while (true)
            {
                try
                {
                    // Rebuilt on every attempt from the values read out of startup.sys; in SQL
                    // Server connection strings a Connect Timeout of 0 means a connection attempt
                    // waits without a time limit.
                    global.connString = "Server= " + server + " ;Initial Catalog=" + database + ";user id = " + uid + " ;password=" + pass + ";Connect Timeout=0";
                    DataSet ds = global.GetDataset("Select * from POS_COMP", "tbl");
                    // When POS_COMP has several rows the last one read wins; when it has none,
                    // clientid and companyName keep their previous values and the method still
                    // returns as a success.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Client id is the two key columns joined by a hyphen, for example
                        // Client_ID 12 and Property_ID 3 give "12-3"; this string later identifies
                        // the service to the hub.
                        global.clientid = dr["Client_ID"].ToString() + "-" + dr["Property_ID"].ToString();
                        global.companyName = dr["Comp_Name"].ToString();
                    }
                    // Success path: leaves the loop without sleeping.
                    return;
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the connection string is not written to the log.
                    writelog("getsqldata: " + ex.Message.ToString());
                }
                // Five-second pause between failed attempts so a database that is down is not
                // retried in a tight loop.
                Thread.Sleep(5000);
            }

        }
        /// <summary>
        /// Reads configuration synchronously, then hands all database and hub work to a background
        /// thread so the start request can complete. A failure while reading configuration is
        /// logged and rethrown, which fails the service start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Source and log must be set before anything writes to eventLog1, including
                // writelog's fallback.
                eventLog1.Source = "BelvaTia";
                eventLog1.Log = "BelvaTiaLog";
                // Location is the full path of the entry assembly file.
                global.apppath = System.Reflection.Assembly.GetEntryAssembly().Location;
                // Cuts the last 23 characters off that path; the result is used as a plain string
                // prefix for both the Doc log folder and startup.sys, so it must match the
                // installed folder layout.
                global.apppath = global.apppath.Substring(0, global.apppath.Length - 23);
                // Progress markers written to the daily log show how far start-up got if it later
                // fails.
                writelog("Step1");
                ArrayList lines = new ArrayList();
                string line;
                string server = "";
                string database = "";
                string uid = "";
                string pass = "";
                // Reads every line of startup.sys into memory before any of them is interpreted; a
                // missing file throws, is logged and fails the start.
                using (StreamReader filestring = new StreamReader(global.apppath + "/startup.sys"))
                {
                    while ((line = filestring.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }

                writelog("Step2");
                // Line index 0 is not read; indexes 1 to 4 are taken as database, server, user id
                // and password, so a file with fewer than five lines throws an out-of-range
                // exception and the service fails to start.
                database = lines[1].ToString();
                server = lines[2].ToString();
                uid = lines[3].ToString();
                pass = lines[4].ToString();
                // A sixth line, when present, replaces the default hub address.
                if (lines.Count > 5) ServerURI = lines[5].ToString();
                // Errors from creating or starting the thread are swallowed by the empty catch, so
                // OnStart does not report them.
                try
                {
                    // Order of steps is required: getsqldata sets global.clientid, which
                    // sendreceivedata puts into the hub URL. sendreceivedata returns at its first
                    // await, so the poll loop begins while the first connection attempt is still
                    // in flight.
                    check = new Thread(() =>
                    {
                        getsqldata(server, database, uid, pass);
                        writelog("send Receive");
                        sendreceivedata();
                        writelog("check Connection");
                        // Never returns; the thread stays in this poll loop until the service
                        // stops it.
                        checkconnectionstate();
                    });
                    check.Start();
                }
                catch { }
              
            }
            catch (Exception ex)
            {
                // Logged before the rethrow so the reason for a failed start reaches the daily
                // file as well as the service manager.
                writelog("Onstart:" + ex.Message.ToString());
                // Rethrowing preserves the original stack and makes the service manager treat the
                // start as failed.
                throw;


            }
        }
        /// <summary>
        /// Watchdog loop that logs the connection state every 30 seconds and calls sendreceivedata
        /// whenever the state is Disconnected. Connecting and Reconnecting are only logged, leaving
        /// the client's automatic reconnect to finish. Any exception, for example a null Connection
        /// when the first build failed before assignment, is swallowed and the loop carries on.
        /// </summary>
        void checkconnectionstate()
        {
            while (true)
            {
                try
                {
                    writelog(Connection.State.ToString());
                    // A Disconnected state here means automatic reconnect has given up or the
                    // first start failed; sendreceivedata's own guard stops this from overlapping
                    // an attempt that is already running.
                    if (Connection.State == HubConnectionState.Disconnected)
                    {
                        writelog("Disconnected");
                        sendreceivedata();
                    }
                    else if (Connection.State == HubConnectionState.Connected)
                    {
                        writelog("Connected");
                    }

                }
                catch { }
                // Thirty-second polling interval; it is also the worst-case delay before a dropped
                // connection is noticed by this loop.
                Thread.Sleep(30000);
            }
        }
        /// <summary>
        /// Waits two seconds and then asks sendreceivedata for a new connection, swallowing any
        /// exception; it does the same as the Closed handler registered in sendreceivedata.
        /// </summary>
        void Connection_Closed()
        {
            try
            {
                Thread.Sleep(2000);
                sendreceivedata();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Creates, wires and starts a new hub connection unless one is already starting or
        /// present. The lock makes the check and the setting of starting a single step, so the poll
        /// loop, the Closed handler and senddata's error path cannot build two connections at once.
        /// Being async void, callers get control back at the first await and never see its
        /// exceptions; everything is logged here instead.
        /// </summary>
        async void sendreceivedata()
        {
            lock (this)
            {
                // Guard example: while a previous connection is Connected, Connecting or
                // Reconnecting, or another call has starting set, the call returns at once; only a
                // null or Disconnected connection with starting false proceeds.
                if (starting || (Connection != null && Connection.State != HubConnectionState.Disconnected)) return;
                starting = true;
            }
            try
            {
                // URL example: with client id "12-3" the hub is reached at ServerURI +
                // "?username=12-3". WithAutomaticReconnect makes the client retry on its default
                // schedule after a drop, raising Closed only once those retries are exhausted or
                // the connection is stopped.
                Connection = new HubConnectionBuilder().WithUrl(ServerURI + "?username=" + global.clientid).WithAutomaticReconnect().Build();
                // On close, logs whether an error caused it, waits two seconds on the calling
                // thread and starts a fresh connection; the object being closed is then replaced
                // by the new one.
                Connection.Closed += (exception) =>
                {
                    // A null exception means the connection ended without an error being reported.
                    if (exception == null)
                    {
                        writelog($"Connection closed without error.");
                    }
                    else
                    {
                        writelog($"Connection closed due to an error: {exception}");
                    }
                    Thread.Sleep(2000);
                    sendreceivedata();
                    return null;
                };
                // Registers the handler for the hub's "RecMsg" call: name identifies who asked and
                // is passed back so the reply can be addressed to them, message carries the
                // request code and parameters.
                Connection.On<string, string>("RecMsg", (name, message) =>

                {
                    writelog(name + " : " + message);
                    // senddata is async void, so this handler returns as soon as senddata reaches
                    // its first await; replies run independently of one another.
                    senddata(name, message);
                });
                try
                {
                    writelog(global.clientid + " Connected to server...");
                    // The log line above is written before StartAsync completes, so it records an
                    // attempt, not a confirmed connection.
                    await Connection.StartAsync();
                }
                catch (HttpRequestException)
                {
                    writelog("Unable to connect to server: Start server before connecting clients.");
                    // Fifty-second back-off before retrying a hub that refused or could not be
                    // reached.
                    await Task.Delay(50000);
                    // Cleared before the recursive call so that call's guard lets it through; the
                    // return then skips the final reset.
                    starting = false;
                    // Recursive retry; each failure schedules the next one 50 seconds later until
                    // a start succeeds.
                    sendreceivedata();
                    return;
                }

            }
            catch (Exception ex)
            {
                writelog("sendreceivedata: " + ex.Message.ToString());

            }
            // Reached after a successful start or a logged non-HTTP failure; the poll loop's next
            // Disconnected check can then start another attempt.
            starting = false;
        }
        /// <summary>
        /// Builds the front-office snapshot for the application date: room counts by status,
        /// blocked rooms, expected arrivals, check-ins, check-outs, billed total and collections.
        /// Every figure is filtered on one date string in yyyy/MM/dd form. Any exception except in
        /// the arrivals query is logged and makes the method return null.
        /// </summary>
        public fostatus sendFOStatus()
        {
            try
            {
                fostatus fs = new fostatus();
                int occroom = 0, vacantroom = 0, blockroom = 0;
                DataSet dscl = global.GetDataset("select * from FO_Config", "Tbl");
                DateTime appdate = DateTime.Now;
                foreach (DataRow dr in dscl.Tables[0].Rows)
                {
                    // Application date comes from the last FO_Config row with a non-empty
                    // App_Date; with no such row the current system date and time is used.
                    if (dr["App_Date"].ToString() != "") appdate = Convert.ToDateTime(dr["App_Date"]);
                }
                int totalroom = 0;

                // Total rooms counts only the O and V status groups, so rooms with any other
                // status are left out of totalrooms. Example: groups O = 40, V = 55 and X = 5 give
                // total 95, occupied 40, vacant 55.
                DataSet dstotroom = global.GetDataset("select count(*),Room_Status from FO_Room_Mst group by Room_Status", "tbl");
                foreach (DataRow dr in dstotroom.Tables[0].Rows)
                {
                    if (dr["Room_Status"].ToString() == "O")
                    {
                        totalroom = totalroom + Convert.ToInt32(dr[0]);
                        occroom = Convert.ToInt32(dr[0]);

                    }
                    else if (dr["Room_Status"].ToString() == "V")
                    {
                        totalroom = totalroom + Convert.ToInt32(dr[0]);
                        vacantroom = Convert.ToInt32(dr[0]);
                    }

                }
                DataSet dsroom = global.GetDataset("Select * from FO_Room_Mst", "tbl");

                // One query per room: a room counts as blocked when any FO_Block_Room row for it
                // has From_Date on or before and To_Date on or after the application date, both
                // ends inclusive.
                foreach (DataRow dr in dsroom.Tables[0].Rows)
                {
                    if (findblockedroom(dr["RoomNo"].ToString(), appdate))
                        blockroom++;
                }
                fs.totalrooms = totalroom.ToString();
                fs.blockedrooms = blockroom.ToString();
                fs.vacantrooms = vacantroom.ToString();
                fs.occrooms = occroom.ToString();
                int expectedarrivals = 0;
                // A failure in the arrivals query is swallowed, leaving expected arrivals at 0
                // while the rest of the snapshot is still built.
                try
                {
                    // Expected arrivals is the sum of Tot_Rooms over reservation detail lines
                    // whose reservation arrives on the application date, so one booking for three
                    // rooms adds 3, not 1.
                    DataSet dsres = global.GetDataset("select A.RES_NO,c.GuestName,d.Name,b.Arrival_Date,b.Departure_Date,e.Room_Type,a.Adult,a.Tot_Rooms from FO_Reservation_Detail a,  POS_Guest c,FO_Room_Type_MST e,FO_Reservation b left outer join FO_Company_Master d on b.Company=d.ID where a.Room_Type=e.ID and b.GuestID=c.ID and a.RES_No=b.Res_No and a.DT=b.DT and b.Arrival_Date='" + appdate.ToString("yyyy/MM/dd") + "'", "tbl");
                    foreach (DataRow dr in dsres.Tables[0].Rows)
                    {
                        expectedarrivals = expectedarrivals + Convert.ToInt32(dr["Tot_Rooms"]);
                    }
                }
                catch
                {
                }
                fs.expectedarrivals = expectedarrivals.ToString();
                int checkin = 0;
                // Check-ins counts guest detail lines arriving on the application date for guests
                // flagged F, excluding rows whose header or detail status is C.
                DataSet dschkin = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,POS_Guest c where a.GR_No=b.GR_No and b.guestid=c.id  and c.flag='F' and a.status<>'C' and b.Arr_Date='" + appdate.ToString("yyyy/MM/dd") + "' and b.Status<>'C'", "tbl");
                foreach (DataRow dr in dschkin.Tables[0].Rows)
                {
                    // COUNT returns a single row, so at most one assignment happens; the
                    // empty-string test covers a NULL value.
                    if (dr[0].ToString() != "")
                        checkin = Convert.ToInt32(dr[0]);
                }
                fs.totalcheckin = checkin.ToString();

                int checkout = 0;
                // Same filters as the check-in count, matched on DEP_DATE instead of the arrival
                // date.
                DataSet dscheckout = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,POS_Guest c where a.GR_No=b.GR_No and b.guestid=c.id  and c.flag='F' and a.status<>'C' and  b.DEP_DATE='" + appdate.ToString("yyyy/MM/dd") + "' and b.Status<>'C'", "tbl");
                foreach (DataRow dr in dscheckout.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                        checkout = Convert.ToInt32(dr[0]);
                }
                fs.totalcheckout = checkout.ToString();
               
                double totalbill = 0;
                // SUM over no matching rows yields NULL, which ToString turns into an empty
                // string; the check keeps the total at 0 in that case instead of failing the
                // conversion.
                DataSet dsbill = global.GetDataset("select sum(Total) from FO_Bill_MST where Status<>'C' and DT='" + appdate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in dsbill.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                        totalbill = Convert.ToDouble(dr[0]);
                }
                // Formatted with two decimals, for example 1234.5 becomes "1234.50".
                fs.totalbillvalue = totalbill.ToString("0.00");

                double totalcollection = 0;
                DataSet dscol = global.GetDataset("select sum(Amount) from FO_REC_TRN where Status<>'C' and DT='" + appdate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in dscol.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                        totalcollection = Convert.ToDouble(dr[0]);
                }
                fs.totalcollection = totalcollection.ToString("0.00");

                return fs;

            }
            catch (Exception ex)
            {
                writelog("sendFOStatus Ex:" + ex.Message.ToString());
                // A null result is still serialized and sent by senddata, so the requester
                // receives a null data value.
                return null;
            }
        }
        /// <summary>
        /// Builds a per-day occupancy grid for each active room type across fromdate to todate
        /// inclusive. Five series are collected per type (total, reserved, blocked, occupied,
        /// available) and emitted as five occupancy entries in that fixed order, so the result
        /// holds five entries per active type. Each day costs three queries per type.
        /// </summary>
        public List<occupancy> sendFOOccupancy(DateTime fromdate, DateTime todate)
        {
            try
            {
                DateTime dt = fromdate;
                DataSet dsroomtype = global.GetDataset("select ID,Room_Type from FO_Room_Type_Mst where Status='A'", "tbl");
                List<occupancy> lst = new List<occupancy>();
                foreach (DataRow drrt in dsroomtype.Tables[0].Rows)
                {
                    int totalroom = 0;
                    // Room total per type is read once and repeated for every day in the range.
                    DataSet dsr = global.GetDataset("select count(*) from FO_Room_mst where Room_Type='" + drrt["ID"].ToString() + "'", "tbl");
                    foreach (DataRow drr in dsr.Tables[0].Rows)
                    {
                        totalroom = Convert.ToInt32(drr[0]);
                    }
                    int resroom = 0;
                    // Reset for each room type so every type's series starts at fromdate.
                    dt = fromdate;
                    ArrayList arrtotrooms = new ArrayList();
                    ArrayList arrbooked = new ArrayList();
                    ArrayList arrblock = new ArrayList();
                    ArrayList arroccupied = new ArrayList();
                    ArrayList arravailable = new ArrayList();
                    // Inclusive day loop: a range of one day yields one value per series; if
                    // fromdate is later than todate no days are added and each entry gets an empty
                    // list. Comparison includes the time of day of both arguments.
                    for (; dt <= todate; dt = dt.AddDays(1))
                    {
                        arrtotrooms.Add(totalroom.ToString());
                        resroom = 0;
                        // Reserved counts only reservations arriving on that exact day, summing
                        // their room counts, for guests flagged F and excluding status C.
                        DataSet dsres = global.GetDataset("Select sum(d.Tot_Rooms) from FO_Reservation a, FO_Reservation_Detail d,FO_Room_Type_Mst b,POS_Guest c where a.Res_No=d.Res_No and  d.Room_Type=b.ID and b.ID='" + drrt["ID"].ToString() + "' and a.GuestID=c.ID and c.flag='F' and a.Arrival_Date='" + dt.ToString("yyyy/MM/dd") + "'  and a.status<>'C'", "tbl");
                        foreach (DataRow drres in dsres.Tables[0].Rows)
                        {
                            // SUM over no rows gives NULL, so an empty string here leaves the
                            // day's reserved count at 0.
                            if (drres[0].ToString() != "")
                                resroom = Convert.ToInt32(drres[0]);
                        }
                        arrbooked.Add(resroom.ToString());
                        int blockroom = 0;
                        // Blocked count for the day uses an inclusive From_Date/To_Date test
                        // joined through the room master to this room type.
                        DataSet dsbl = global.GetDataset("select count(*) from FO_Block_Room a,FO_Room_Mst b,FO_ROOM_TYPE_MST c where a.Room_No=b.RoomNo and b.Room_Type=c.ID and c.ID='" + drrt["ID"].ToString() + "' and From_Date<='" + dt.ToString("yyyy/MM/dd") + "' and To_Date>='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
                        foreach (DataRow drbl in dsbl.Tables[0].Rows)
                        {
                            if (drbl[0].ToString() != "")
                                blockroom = Convert.ToInt32(drbl[0].ToString());
                        }
                        arrblock.Add(blockroom.ToString());
                        int occroom = 0;
                        // Occupied means a detail line that arrived on or before the day, is
                        // expected to leave after it, has no departure date and belongs to a
                        // check-in with status I.
                        DataSet dsocc = global.GetDataset("select count(*) from FO_Checkin a,FO_Checkin_Detail b,FO_Room_Mst c,FO_ROOM_TYPE_MST d where b.Room_No=c.RoomNo and c.Room_Type=d.ID and d.ID='" + drrt["ID"].ToString() + "' and a.GR_No=b.GR_No and b.Arr_Date<='" + dt.ToString("yyyy/MM/dd") + "' and b.EXP_Date>'" + dt.ToString("yyyy/MM/dd") + "' and a.Status='I' and b.Dep_Date is null", "tbl");
                        foreach (DataRow drocc in dsocc.Tables[0].Rows)
                        {
                            if (drocc[0].ToString() != "")
                                occroom = Convert.ToInt32(drocc[0]);
                        }
                        arroccupied.Add(occroom.ToString());
                        // Available is derived, not queried: for example 20 total minus 3
                        // reserved, 1 blocked and 10 occupied gives 6. No lower bound is applied,
                        // so the value can be negative.
                        arravailable.Add((totalroom - resroom - blockroom - occroom).ToString());
                    }
                    occupancy o = new occupancy();
                    o.roomtype = drrt["Room_Type"].ToString();
                    o.status = "Total Rooms";
                    // Each series restarts its own date counter at fromdate so its points line up
                    // with the collected values; rs.dt keeps only the day of the month, so a range
                    // crossing a month end produces days such as 30, 31, 1, 2.
                    DateTime dt3 = fromdate;
                    List<roomstatus> lstroomstatus = new List<roomstatus>();
                    foreach (string arr in arrtotrooms)
                    {
                        roomstatus rs = new roomstatus();
                        rs.dt = dt3.Day;
                        rs.val = Convert.ToInt32(arr);
                        lstroomstatus.Add(rs);
                        dt3 = dt3.AddDays(1);
                    }
                    o.dtval = lstroomstatus;
                    lst.Add(o);
                    o = new occupancy();
                    o.roomtype = drrt["Room_Type"].ToString();
                    o.status = "Reserved Rooms";
                    dt3 = fromdate;
                    lstroomstatus = new List<roomstatus>();
                    foreach (string arr in arrbooked)
                    {
                        roomstatus rs = new roomstatus();
                        rs.dt = dt3.Day;
                        rs.val = Convert.ToInt32(arr);
                        lstroomstatus.Add(rs);
                        dt3 = dt3.AddDays(1);
                    }
                    o.dtval = lstroomstatus;
                    lst.Add(o);
                    o = new occupancy();
                    o.roomtype = drrt["Room_Type"].ToString();
                    o.status = "Block Rooms";
                    dt3 = fromdate;
                    lstroomstatus = new List<roomstatus>();
                    foreach (string arr in arrblock)
                    {
                        roomstatus rs = new roomstatus();
                        rs.dt = dt3.Day;
                        rs.val = Convert.ToInt32(arr);
                        lstroomstatus.Add(rs);
                        dt3 = dt3.AddDays(1);
                    }
                    o.dtval = lstroomstatus;
                    lst.Add(o);
                    o = new occupancy();
                    o.roomtype = drrt["Room_Type"].ToString();
                    o.status = "Occupied Rooms";
                    dt3 = fromdate;
                    lstroomstatus = new List<roomstatus>();
                    foreach (string arr in arroccupied)
                    {
                        roomstatus rs = new roomstatus();
                        rs.dt = dt3.Day;
                        rs.val = Convert.ToInt32(arr);
                        lstroomstatus.Add(rs);
                        dt3 = dt3.AddDays(1);
                    }
                    o.dtval = lstroomstatus;
                    lst.Add(o);
                    o = new occupancy();
                    o.roomtype = drrt["Room_Type"].ToString();
                    o.status = "Available Rooms";
                    dt3 = fromdate;
                    lstroomstatus = new List<roomstatus>();
                    foreach (string arr in arravailable)
                    {
                        roomstatus rs = new roomstatus();
                        rs.dt = dt3.Day;
                        rs.val = Convert.ToInt32(arr);
                        lstroomstatus.Add(rs);
                        dt3 = dt3.AddDays(1);
                    }
                    o.dtval = lstroomstatus;
                    lst.Add(o);


                }
                return lst;

            }
            catch (Exception ex)
            {
                writelog("sendFOOccupancy Ex:" + ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Returns true when at least one block row covers the given date for the room, inclusive
        /// at both ends; the loop body only marks that a row was seen.
        /// </summary>
        private bool findblockedroom(string roomno, DateTime dt)
        {
            bool val = false;
            DataSet dsblk = global.GetDataset("select * from FO_Block_Room where Room_No='" + roomno + "' and From_Date<='" + dt.ToString("yyyy/MM/dd") + "' and To_Date>='" + dt.ToString("yyyy/MM/dd") + "'", "tbl");
            foreach (DataRow dr in dsblk.Tables[0].Rows)
            {
                val = true;
            }
            return val;
        }
        /// <summary>
        /// Returns the name of the guest with this id and flag F, the last row winning if there are
        /// several, or an empty string when none match.
        /// </summary>
        private string findguestname(string guestid)
        {
            string guestname = "";
            DataSet dsg = global.GetDataset("select GuestName from POS_Guest where ID='" + guestid + "' and Flag='F'", "tbl");
            foreach (DataRow drg in dsg.Tables[0].Rows)
            {
                guestname = drg["GuestName"].ToString();
            }
            return guestname;
        }
        /// <summary>
        /// Company name for the id, or an empty string when the id has no match.
        /// </summary>
        private string findcompanyname(string companyid)
        {
            string companyname = "";
            DataSet dsg = global.GetDataset("select Name from fo_company_master where ID='" + companyid + "'", "tbl");
            foreach (DataRow drg in dsg.Tables[0].Rows)
            {
                companyname = drg["Name"].ToString();
            }
            return companyname;
        }
        /// <summary>
        /// Room type name for the id, or an empty string when the id has no match.
        /// </summary>
        private string findroomtype(string roomtypeid)
        {
            string roomtype = "";
            DataSet dsg = global.GetDataset("select Room_Type from FO_Room_Type_Mst where ID='" + roomtypeid + "'", "tbl");
            foreach (DataRow drg in dsg.Tables[0].Rows)
            {
                roomtype = drg["Room_Type"].ToString();
            }
            return roomtype;
        }
        /// <summary>
        /// Sum of non-cancelled receipt amounts recorded against the reservation number; returns 0
        /// when nothing matches, because SUM then yields NULL.
        /// </summary>
        public double findadvance(string resno)
        {
            double amt = 0;
            DataSet dsg = global.GetDataset("select sum(Amount) from FO_REC_TRN where RES_No='" + resno + "' and Status<>'C'", "tbl");
            foreach (DataRow drg in dsg.Tables[0].Rows)
            {
                if (drg[0].ToString() != "")
                {
                    amt = Convert.ToDouble(drg[0]);
                }
            }
            return amt;
        }
        /// <summary>
        /// Lists reservations arriving between the two dates inclusive, one entry per reservation
        /// detail line, since the header is joined to its detail rows. Names come from per-row
        /// lookups, so each line costs several extra queries. Any conversion failure discards the
        /// whole list and returns null.
        /// </summary>
        public List<reservation> sendFOReservation(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<reservation> lstreservation = new List<reservation>();
                DataSet dsres = global.GetDataset("select * from FO_Reservation a,FO_Reservation_Detail b where a.RES_No=b.Res_No and a.arrival_date>='" + fromdate.ToString("yyyy/MM/dd") + "' and a.arrival_date<='" + todate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow dr in dsres.Tables[0].Rows)
                {
                    reservation res = new reservation();
                    res.resno = dr["Res_No"].ToString();
                    res.guestname = findguestname(dr["GuestID"].ToString());
                    // The company lookup runs only when the reservation has a company id;
                    // otherwise companyname is never assigned by this method.
                    if (dr["Company"].ToString() != "")
                        res.companyname = findcompanyname(dr["company"].ToString());
                    res.roomtype = findroomtype(dr["Room_Type"].ToString());
                    // Room count, adults and tariff are converted through strings, so a NULL in
                    // any of them throws and the whole request returns null.
                    res.rooms = Convert.ToInt32(dr["Tot_Rooms"].ToString());
                    res.arrival_date = Convert.ToDateTime(dr["Arrival_Date"]).ToString("dd/MM/yyyy");
                    res.departure_date = Convert.ToDateTime(dr["Departure_Date"]).ToString("dd/MM/yyyy");
                    res.pax = Convert.ToInt32(dr["Adult"].ToString());
                    res.tariff = Convert.ToDouble(dr["Tariff"].ToString());
                    // Advance is looked up by reservation number, so every detail line of the same
                    // reservation carries the same total.
                    res.advance = findadvance(dr["Res_No"].ToString());
                    lstreservation.Add(res);
                }
                return lstreservation;

            }
            catch (Exception ex)
            {
                writelog("sendFOReservation Ex:" + ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Lists non-cancelled billing transactions in the date range with the transaction head's
        /// name. The amount is net of the line's percentage discount, computed in SQL as AMOUNT -
        /// Amount*Disc/100; for example 1000 with Disc 10 gives 900.
        /// </summary>
        public List<fotransaction> sendFOTransaction(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<fotransaction> lsttrn = new List<fotransaction>();
                DataSet dsres = global.GetDataset("select DT,TRN_REFNO,(AMOUNT-Amount*Disc/100) as amt,CGST,SGST,IGST,CESS,UID,Room_No,Name,a.remark from FO_BILL_TRN a,FO_TRANSACTION_HEAD_MST b where a.trn_type=b.Code and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and a.Status<>'C'", "trn");
                foreach (DataRow dr in dsres.Tables[0].Rows)
                {
                    fotransaction res = new fotransaction();
                    res.dt = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    res.refno = dr["TRN_RefNo"].ToString();
                    // Each amount and tax column is checked for NULL separately and defaults to 0,
                    // so one missing tax value does not fail the list.
                    if (dr["Amt"].ToString() != "")
                        res.amount = Convert.ToDouble(dr["Amt"]);
                    else
                        res.amount = 0;
                    if (dr["CGST"].ToString() != "")
                        res.cgst = Convert.ToDouble(dr["CGST"]);
                    else
                        res.cgst =0;
                    if (dr["SGST"].ToString() != "")
                        res.sgst = Convert.ToDouble(dr["SGST"]);
                    else
                        res.sgst = 0;
                    if (dr["IGST"].ToString() != "")
                        res.igst = Convert.ToDouble(dr["IGST"]);
                    else
                        res.igst = 0;
                    if (dr["CESS"].ToString() != "")
                        res.cess = Convert.ToDouble(dr["CESS"]);
                    else
                        res.cess =0;
                    res.uid =dr["uid"].ToString();
                    res.roomno = dr["Room_No"].ToString();
                    res.name = dr["Name"].ToString();
                    res.remark = dr["Remark"].ToString();
                    lsttrn.Add(res);
                }
                return lsttrn;

            }
            catch (Exception ex)
            {
                writelog("sendFOTransaction Ex:" + ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Builds the bill register for non-cancelled bills dated in the range. For each bill it
        /// finds the first guest line (sn 1) of the check-in that carries the bill number,
        /// optionally its company, and the receipts against the bill's registration number. The
        /// stay fields are reset per bill, so a bill with no linked check-in reports the current
        /// date for arrival and departure, zero period and zero pax.
        /// </summary>
        public List<fobillregister> sendFOBillRegister(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<fobillregister> lsttrn = new List<fobillregister>();
                DateTime arrdate = DateTime.Now;
                DateTime depdate = DateTime.Now;
                int period = 0;
                int pax = 0;
                string guestname = "", companyname = "", gstin = "", roomno = "";
                double paid = 0;
                DataSet dsbill = global.GetDataset("select * from FO_Bill_Mst where dt>='" + fromdate.ToString("yyyy/MM/dd") + "' and dt<='" + todate.ToString("yyyy/MM/dd") + "' and status<>'C'", "tbl");
                foreach (DataRow drbill in dsbill.Tables[0].Rows)
                {
                    companyname = "";
                    gstin = "";
                    paid = 0;
                    guestname = "";
                    roomno = "";
                    arrdate = DateTime.Now;
                    depdate = DateTime.Now;
                    period = 0;
                    pax = 0;
                    // The sn=1 filter keeps one guest line per check-in; if several check-ins
                    // share the bill number the last one read wins.
                    DataSet dscheck = global.GetDataset("select * from Fo_Checkin a,Fo_checkin_Detail b,POS_Guest c where a.gr_no=b.gr_no and a.Property_id=b.property_id and b.guestid=c.id and c.flag='F' and b.sn=1 and Bill_No='" + drbill["bill_no"].ToString() + "'", "misc");
                    foreach (DataRow drc in dscheck.Tables[0].Rows)
                    {
                        arrdate = Convert.ToDateTime(drc["Arrival_Date"]);
                        depdate = Convert.ToDateTime(drc["Dep_Date"]);
                        // Period is whole days, truncated: arrival on the 10th at 14:00 and
                        // departure on the 12th at 11:00 is 1 day 21 hours, so period is 1.
                        period = (depdate - arrdate).Days;
                        pax = Convert.ToInt32(drc["Adult"]);
                        guestname = drc["GuestName"].ToString();
                        roomno = drc["room_no"].ToString();
                        // Company name and GSTIN are filled only when the check-in has a company
                        // id; otherwise they stay empty strings.
                        if (drc["compid"].ToString() != "")
                        {
                            DataSet dscomp = global.GetDataset("select * from fo_company_master where id='" + drc["compid"].ToString() + "'", "tbl");
                            foreach (DataRow drcomp in dscomp.Tables[0].Rows)
                            {
                                companyname = drcomp["Name"].ToString();
                                gstin = drcomp["GSt_No"].ToString();
                            }
                        }
                    }
                    // Paid is the sum of non-cancelled receipts whose gr_no equals the bill's
                    // reg_no; a NULL sum leaves it at 0.
                    DataSet dsrec = global.GetDataset("select sum(amount) as Amount from fo_rec_trn a where  a.gr_no='" + drbill["reg_no"].ToString() + "'  and a.Status<>'C'", "tbl");
                    if (dsrec.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drrec in dsrec.Tables[0].Rows)
                        {
                            if (drrec[0].ToString() != "")
                                paid = Convert.ToDouble(drrec[0].ToString());
                        }
                    }
                    fobillregister res = new fobillregister();
                    res.dt = Convert.ToDateTime(drbill["dt"]).ToString("dd/MM/yyyy");
                    res.billno = drbill["Bill_no"].ToString();
                    res.guestname = guestname;
                    res.companyname = companyname;
                    res.gstin = gstin;
                    res.roomno = roomno;
                    res.arrival_date = arrdate.ToString("dd/MM/yyyy");
                    res.departure_date = depdate.ToString("dd/MM/yyyy");
                    res.period = period;
                    res.pax = pax;
                    // Bill tax and total columns are converted directly, so a NULL in any of them
                    // throws and the whole register returns null.
                    res.cgstamount = Convert.ToDouble(drbill["CGST"]);
                    res.sgstamount = Convert.ToDouble(drbill["SGST"]);
                    res.igstamount = Convert.ToDouble(drbill["IGST"]);
                    res.othamount = Convert.ToDouble(drbill["CESS"]);
                    res.Total = Convert.ToDouble(drbill["Total"]);
                    res.Paid = paid;
                    lsttrn.Add(res);
                }

                return lsttrn;

            }
            catch (Exception ex)
            {
                writelog("sendFOBillRegister Ex:" + ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Dispatches one hub request to the matching report builder and sends the reply back to
        /// the hub. RS, TS and FO must match the whole message; every other code is matched on the
        /// first two characters, with parameters split on '#', for example
        /// "BS#&lt;from&gt;#&lt;to&gt;" or "TD#&lt;table&gt;". A code that matches nothing sends
        /// the raw message back unchanged. Any exception, such as a message shorter than two
        /// characters, missing parameters or an unparsable date, is logged, no reply is sent, and a
        /// reconnect is requested.
        /// </summary>
        async void senddata(string name, string message)
        {
            try
            {

                // Default reply is the request itself, so unknown codes are echoed.
                string funresponse = message;
                // Reply envelope: the type repeats the request code and data holds the builder's
                // result already serialized, so the payload is JSON text nested as a string inside
                // the outer JSON.
                response resp = new response();
                // Whole-message tests come before the prefix tests; "RS#x", for instance, matches
                // nothing and is echoed.
                if (message == "RS")
                {
                    resp.type = "RS";
                    resp.data = JsonConvert.SerializeObject(sendcurrentsale());
                    funresponse = JsonConvert.SerializeObject(resp);
                    
                }
                else if (message == "TS")
                {
                    resp.type = "TS";
                    resp.data = JsonConvert.SerializeObject(sendTableStatus());
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "TD")
                {
                    // Table requests take the table number as the single parameter after '#'; it
                    // is passed on as text.
                    string[] request = message.Split('#');
                    resp.type = "TD";
                    resp.data = JsonConvert.SerializeObject (sendTableDetailbill(request[1]));
                    funresponse = JsonConvert.SerializeObject(resp);

                }
                else if (message.Substring(0, 2) == "TO")
                {
                    string[] request = message.Split('#');
                    resp.type = "TO";
                    resp.data = JsonConvert.SerializeObject(sendTableDetailorder(request[1]));

                    funresponse = JsonConvert.SerializeObject(resp);

                }
                else if (message.Substring(0, 2) == "BS")
                {
                    string[] request = message.Split('#');
                    resp.type = "BS";
                    // Date parameters are parsed with Convert.ToDateTime under the service's
                    // current culture, so the requester must send dates in a form that culture
                    // accepts.
                    resp.data = JsonConvert.SerializeObject(senddailysale(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "SS")
                {
                    string[] request = message.Split('#');
                    resp.type = "SS";
                    resp.data = JsonConvert.SerializeObject(sendcorpSalesummaryreport(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "MS")
                {
                    string[] request = message.Split('#');
                    resp.type = "MS";
                    resp.data = JsonConvert.SerializeObject(sendcorpMenureport(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "AU")
                {
                    string[] request = message.Split('#');
                    resp.type = "AU";
                    resp.data = JsonConvert.SerializeObject(getauditdetail(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));
                    funresponse = JsonConvert.SerializeObject(resp);



                }
                else if (message.Substring(0, 2) == "DI")
                {
                    // DI, SB and CB all fetch the same bill detail for a bill number and date;
                    // only the type code in the reply differs.
                    resp.type = "DI";
                    string[] request = message.Split('#');
                    resp.data = JsonConvert.SerializeObject (sendbilldetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "SB")
                {
                    resp.type = "SB";
                    string[] request = message.Split('#');
                    resp.data = JsonConvert.SerializeObject (sendbilldetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "CB")
                {
                    resp.type = "CB";
                    string[] request = message.Split('#');
                    resp.data = JsonConvert.SerializeObject (sendbilldetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "CO")
                {
                    resp.type = "CO";
                    string[] request = message.Split('#');
                    // CO and CC take an order number and a date; CO goes to sendorderdetailCancel
                    // and CC to sendorderdetail.
                    resp.data = JsonConvert.SerializeObject(sendorderdetailCancel(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "CC")
                {
                    resp.type = "CC";
                    string[] request = message.Split('#');
                    resp.data = JsonConvert.SerializeObject(sendorderdetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "OM")
                {
                    resp.type = "OM";
                    string[] request = message.Split('#');
                    // OM and BM return old-versus-current snapshots of a modified order or bill,
                    // keyed by number and date.
                    resp.data = JsonConvert.SerializeObject(sendordermodificationdetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "BM")
                {
                    resp.type = "BM";
                    string[] request = message.Split('#');
                    resp.data = JsonConvert.SerializeObject(sendbillmodificationdetail(request[1], request[2]));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message == "FO")
                {
                    resp.type = "FO";
                    resp.data = JsonConvert.SerializeObject(sendFOStatus());
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "OA")
                {
                    string[] request = message.Split('#');
                    resp.type = "OA";
                    
                    // Occupancy grids, reservations, transactions and bill registers all take a
                    // from and to date as the second and third '#' fields.
                    resp.data = JsonConvert.SerializeObject(sendFOOccupancy(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));
                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "FR")
                {
                    string[] request = message.Split('#');
                    resp.type = "FR";
                    resp.data = JsonConvert.SerializeObject(sendFOReservation(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));

                    funresponse = JsonConvert.SerializeObject(resp);
                }
                else if (message.Substring(0, 2) == "FT")
                {
                    string[] request = message.Split('#');
                    resp.type = "FT";
                    resp.data = JsonConvert.SerializeObject(sendFOTransaction(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));

                    funresponse = JsonConvert.SerializeObject(resp);
                } else if (message.Substring(0, 2) == "FB")
                {
                    string[] request = message.Split('#');
                    resp.type = "FB";
                    resp.data = JsonConvert.SerializeObject(sendFOBillRegister(Convert.ToDateTime(request[1]), Convert.ToDateTime(request[2])));

                    funresponse = JsonConvert.SerializeObject(resp);
                }
                // Reply goes to the hub's "Sendparticular" method with this service's client id,
                // the requester's name and the serialized payload.
                await Connection.InvokeAsync("Sendparticular", global.clientid, name, funresponse);

            }
            catch (Exception ex)
            {
                writelog("Senddata Ex:" + ex.Message.ToString());
                // Two-second pause before asking for a reconnect; sendreceivedata returns at once
                // if the connection is not Disconnected, so a report error on a live connection
                // triggers no new connection.
                Thread.Sleep(2000);
                sendreceivedata();
            }

        }

        /// <summary>
        /// Pairs the first saved version of an unbilled order with its current version. The old
        /// header and items come from the modification tables (sno and SN equal to 1); the new
        /// header and items come from the live data tables. With no modification row the method
        /// returns an empty ordermodify; with several, the last row's data wins.
        /// </summary>
        public ordermodify sendordermodificationdetail(string orderno, string date)
        {
            try
            {
                ordermodify od = new ordermodify();
                // Single quotes in the order number are doubled before being embedded in the SQL
                // text.
                DataSet dsav = global.GetDataset("select * from pos_order_trn_mod where dt='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' and Order_No='" + orderno.Replace("'", "''") + "' and sno=1 and bill_no is null", "tbl");

                foreach (DataRow drav in dsav.Tables[0].Rows)
                {
                    od.orderno = orderno;
                    od.orderdate = Convert.ToDateTime(drav["dt"]).ToString("dd/MM/yyyy");
                    od.olduid = drav["uid"].ToString();
                    // Time is formatted as 24-hour hours and minutes, for example 18:05.
                    od.ordertime = Convert.ToDateTime(drav["Time"]).ToString("HH:mm");
                    List<orderitem> lstoitm = new List<orderitem>();
                    DataSet dsitm = global.GetDataset("select itemid,Item_Desc,Item_Qty,Item_Rate,a.Item_Disc from POS_ITEM_trn_Mod a,pos_item_Mst b where a.itemid=b.id and a.dt='" + Convert.ToDateTime(drav["dt"]).ToString("yyyy/MM/dd") + "' and a.order_No='" + drav["order_No"].ToString() + "' and SN=1", "tbl");
                    foreach (DataRow drit in dsitm.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = drit["itemid"].ToString();
                        oi.itemname = drit["Item_Desc"].ToString();
                        oi.itemqty = drit["Item_Qty"].ToString();
                        oi.itemrate = drit["Item_Rate"].ToString();
                        oi.disc = drit["Item_Disc"].ToString();
                        lstoitm.Add(oi);
                    }
                    od.lstolditems = lstoitm;
                    // Current header is read per modification row; if several rows match, the last
                    // one's values remain.
                    DataSet dsbbill = global.GetDataset("select POS_DESC,ORDER_NO,a.Remark,a.pax,a.tbl,a.uid,Time,stw from Pos_Order_trn_Data a,Pos_Pos_mst b  where a.POSID=b.ID  and  Order_No = '" + drav["Order_No"].ToString() + "'  and  DT='" + Convert.ToDateTime(drav["DT"]).ToString("yyyy/MM/dd") + "'  order by Order_No ", "tbl");

                    foreach (DataRow drd in dsbbill.Tables[0].Rows)
                    {
                        od.pos = drd["POS_DESC"].ToString();
                        od.newuid = drd["uid"].ToString();
                        od.modtime = Convert.ToDateTime( drd["Time"]).ToString("HH:mm");
                        od.reason = drd["Remark"].ToString();
                        od.steward = drd["stw"].ToString();
                        od.table = drd["tbl"].ToString();
                        od.pax = drd["pax"].ToString();
                    }
                    List<orderitem> lstitm = new List<orderitem>();
                    // Current items carry no SN filter, so every live item line of the order on
                    // that date is listed.
                    DataSet dsiav = global.GetDataset("select itemid,item_desc,item_Qty,Item_Rate,a.Item_Disc from pos_item_trn_Data a,pos_Item_Mst b where a.itemid=b.id and a.dt='" + Convert.ToDateTime(drav["dt"]).ToString("yyyy/MM/dd") + "' and a.order_no='" + drav["Order_No"].ToString() + "'", "tbl");
                    foreach (DataRow drit in dsiav.Tables[0].Rows)
                    {
                        orderitem i = new orderitem();
                        i.itemcode = drit["itemid"].ToString();
                        i.itemname = drit["item_desc"].ToString();
                        i.itemqty = drit["item_Qty"].ToString();
                        i.itemrate = drit["Item_Rate"].ToString();
                        i.disc = drit["Item_Disc"].ToString();
                        lstitm.Add(i);
                    }
                    od.lstnewitems = lstitm;
                }
                return od;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Pairs the first saved version of a bill with its current version. Old items are those of
        /// orders whose saved version points at the bill, new items those of orders whose live
        /// record points at it. The person and time of the change come from the modification row
        /// (AUID and DV_TIME), while the reason, steward, table, pax and new amount come from the
        /// live bill.
        /// </summary>
        public billmodify sendbillmodificationdetail(string billno, string date)
        {
            try
            {
                billmodify od = new billmodify();
                DataSet dsav = global.GetDataset("select * from pos_bill_trn_mod where dt='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' and Bill_No='" + billno.Replace("'", "''") + "' and sno=1", "tbl");

                foreach (DataRow drav in dsav.Tables[0].Rows)
                {
                    od.billno = billno;
                    od.billdate = Convert.ToDateTime(drav["dt"]).ToString("dd/MM/yyyy");
                    od.olduid = drav["uid"].ToString();
                    od.billtime = Convert.ToDateTime(drav["Time"]).ToString("HH:mm");
                    // Amounts are formatted with two decimals, for example 850 becomes "850.00".
                    od.oldamount = Convert.ToDouble(drav["Total"]).ToString("0.00");
                    List<orderitem> lstoitm = new List<orderitem>();
                    DataSet dsitm = global.GetDataset("select itemid,item_desc,item_qty,item_rate,a.Item_disc from POS_ITEM_trn_Mod a,POS_ITEM_Mst b where a.ITEMID=b.ID and a.DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' and SN=1 and a.ORDER_NO in(select ORDER_NO from POS_ORDER_TRN_Mod where BILL_NO='" + billno.Replace("'", "''") + "' and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' and SNO=1)", "tbl");
                    foreach (DataRow drit in dsitm.Tables[0].Rows)
                    {
                        orderitem oi = new orderitem();
                        oi.itemcode = drit["itemid"].ToString();
                        oi.itemname = drit["item_desc"].ToString();
                        oi.itemqty = drit["item_qty"].ToString();
                        oi.itemrate = drit["item_rate"].ToString();
                        oi.disc = drit["Item_disc"].ToString();
                        lstoitm.Add(oi);
                    }
                    od.lstolditems = lstoitm;
                    DataSet dsbbill = global.GetDataset("select * from POS_BILL_TRN_DATA a,POS_POS_MST b  where a.POSID=b.ID  and  BILL_NO= '" + drav["BILL_NO"].ToString() + "'  and  DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "'  ", "tbl");

                    foreach (DataRow drd in dsbbill.Tables[0].Rows)
                    {
                        od.pos = drd["POS_DESC"].ToString();
                        // Deliberately read from the modification row, not the live bill row, even
                        // though it sits inside the live-row loop.
                        od.newuid = drav["AUID"].ToString();
                        od.modtime = drav["DV_TIME"].ToString();
                        od.reason = drd["REMARK"].ToString();
                        od.steward = drd["STW"].ToString();
                        od.table = drd["TBL"].ToString();
                        od.pax = drd["PAX"].ToString();
                        od.newamount = Convert.ToDouble(drd["TOTAL"]).ToString("0.00");
                    }
                    List<orderitem> lstitm = new List<orderitem>();
                    DataSet dsiav = global.GetDataset("select ITEMID,ITEM_DESC,ITEM_QTY,ITEM_RATE,a.ITEM_DISC from POS_ITEM_TRN_DATA a,POS_ITEM_Mst b where a.ITEMID=b.ID and a.DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' and a.ORDER_NO in(select ORDER_NO from POS_ORDER_TRN_DATA where BILL_NO='" + billno.Replace("'", "''") + "' and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "')", "tbl");
                    foreach (DataRow drit in dsiav.Tables[0].Rows)
                    {
                        orderitem i = new orderitem();
                        i.itemcode = drit["ITEMID"].ToString();
                        i.itemname = drit["ITEM_DESC"].ToString();
                        i.itemqty = drit["ITEM_QTY"].ToString();
                        i.itemrate = drit["ITEM_RATE"].ToString();
                        i.disc = drit["ITEM_DISC"].ToString();
                        lstitm.Add(i);
                    }
                    od.lstnewitems = lstitm;
                }
                return od;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Returns the live header of an order plus its item lines. Open items take their printed
        /// name from POS_Item_Deviation; the others use the item master description. With no
        /// matching order it returns an empty orderdetailfinal.
        /// </summary>
        public orderdetailfinal sendorderdetail(string orderno, string date)
        {
            try
            {
                orderdetailfinal oi = new orderdetailfinal();
                DataSet dsav = global.GetDataset("select * from POS_order_trn_data a,pos_pos_mst b  where a.posid=b.id  and  order_no = '" + orderno.Replace("'", "''") + "'  and  DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "'", "tbl");

                foreach (DataRow drd in dsav.Tables[0].Rows)
                {
                    oi.orderno = orderno;
                    oi.orderdate = Convert.ToDateTime(drd["DT"]).ToString("dd/MM/yyyy");
                    oi.cashier = drd["UID"].ToString();
                    oi.ordertime = Convert.ToDateTime(drd["Time"]).ToString("HH:mm");
                    oi.pos = drd["POS_DESC"].ToString();
                    oi.narration = drd["COMP_GUEST"].ToString();
                    oi.remark = drd["Remark"].ToString();
                    oi.steward = drd["stw"].ToString();
                    oi.table = drd["tbl"].ToString();
                    oi.pax = drd["pax"].ToString();
                    DataSet dsall = global.GetDataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid='" + drd["POSID"].ToString() + "'  and order_no='" + drd["ORDER_NO"].ToString() + "' and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' ", "tbl");
                    List<orderitem> lstitm = new List<orderitem>();
                    foreach (DataRow dritac in dsall.Tables[0].Rows)
                    {
                        orderitem temp = new orderitem();
                        temp.OrderNo = drd["ORDER_NO"].ToString();
                        // Quantity is rounded to a whole number for display, for example 1.5 shows
                        // as "2"; the rate keeps two decimals.
                        temp.itemqty = Convert.ToDouble(dritac["Item_Qty"]).ToString("0");
                        temp.itemrate = Convert.ToDouble(dritac["Item_Rate"]).ToString("0.00");
                        // For open items the name comes from the deviation row matching POS,
                        // order, item, serial number and date; if no such row exists the item's
                        // name is left unset.
                        if (Convert.ToBoolean(dritac["Item_Open"]))
                        {
                            DataSet dsall1 = global.GetDataset("Select Item_Desc from POS_Item_Deviation where  POSID='" + dritac["POSID"].ToString() + "' and Order_No='" + dritac["Order_No"].ToString() + "' and ItemID='" + dritac["ItemID"].ToString() + "' and S_No='" + dritac["S_No"].ToString() + "' and DT='" + Convert.ToDateTime(dritac["DT"]).ToString("yyyy/MM/dd") + "'", "tbl");
                            foreach (DataRow drall in dsall1.Tables[0].Rows)
                            {
                                temp.itemname = drall["Item_Desc"].ToString();
                            }
                        }
                        else
                        {
                            temp.itemname = dritac["Item_desc"].ToString();
                        }
                        lstitm.Add(temp);

                    }
                    oi.lstitems = lstitm;
                }
                return oi;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Builds its result with the same queries and shaping as sendorderdetail and serves the CO
        /// request code.
        /// </summary>
        public orderdetailfinal sendorderdetailCancel(string orderno, string date)
        {
            try
            {
                orderdetailfinal oi = new orderdetailfinal();
                DataSet dsav = global.GetDataset("select * from POS_order_trn_data a,pos_pos_mst b  where a.posid=b.id  and  order_no = '" + orderno.Replace("'", "''") + "'  and  DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "'", "tbl");

                foreach (DataRow drd in dsav.Tables[0].Rows)
                {
                    oi.orderno = orderno;
                    oi.orderdate = Convert.ToDateTime(drd["DT"]).ToString("dd/MM/yyyy");
                    oi.cashier = drd["UID"].ToString();
                    oi.ordertime = Convert.ToDateTime(drd["Time"]).ToString("HH:mm");
                    oi.pos = drd["POS_DESC"].ToString();
                    oi.narration = drd["COMP_GUEST"].ToString();
                    oi.remark = drd["Remark"].ToString();
                    oi.steward = drd["stw"].ToString();
                    oi.table = drd["tbl"].ToString();
                    oi.pax = drd["pax"].ToString();
                    DataSet dsall = global.GetDataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid='" + drd["POSID"].ToString() + "'  and order_no='" + drd["ORDER_NO"].ToString() + "' and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "' ", "tbl");
                    List<orderitem> lstitm = new List<orderitem>();
                    foreach (DataRow dritac in dsall.Tables[0].Rows)
                    {
                        orderitem temp = new orderitem();
                        temp.OrderNo = drd["ORDER_NO"].ToString();
                        temp.itemqty = Convert.ToDouble(dritac["Item_Qty"]).ToString("0");
                        temp.itemrate = Convert.ToDouble(dritac["Item_Rate"]).ToString("0.00");
                        if (Convert.ToBoolean(dritac["Item_Open"]))
                        {
                            DataSet dsall1 = global.GetDataset("Select Item_Desc from POS_Item_Deviation where  POSID='" + dritac["POSID"].ToString() + "' and Order_No='" + dritac["Order_No"].ToString() + "' and ItemID='" + dritac["ItemID"].ToString() + "' and S_No='" + dritac["S_No"].ToString() + "' and DT='" + Convert.ToDateTime(dritac["DT"]).ToString("yyyy/MM/dd") + "'", "tbl");
                            foreach (DataRow drall in dsall1.Tables[0].Rows)
                            {
                                temp.itemname = drall["Item_Desc"].ToString();
                            }
                        }
                        else
                        {
                            temp.itemname = dritac["Item_desc"].ToString();
                        }
                        lstitm.Add(temp);

                    }
                    oi.lstitems = lstitm;
                }
                return oi;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Assembles a printed-style bill: non-zero tax lines, header fields from the bill row, and
        /// item lines from every order linked to the bill under that bill's POS. Items are then
        /// merged by name. Any exception is logged and null is returned.
        /// </summary>
        private billdetail sendbilldetail(string billno, string date)
        {
            try
            {

                billdetail bd = new billdetail();
                DataSet dstx = global.GetDataset("Select * from POS_TAX_TRN_DATA a,POS_TAXCODE b  where  a.TAXID=b.ID and BILL_NO='" + billno.Replace("'", "''") + "'  and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "'", "tbl");
                List<taxtrn> lsttx = new List<taxtrn>();
                foreach (DataRow drtx in dstx.Tables[0].Rows)
                {
                    // Tax codes with a zero amount are dropped, so only taxes actually charged
                    // appear.
                    if (Convert.ToDouble(drtx["TAXAMT"]) !=0)
                    {
                        taxtrn temp = new taxtrn();
                        temp.taxname = drtx["TaxName"].ToString();
                        temp.taxable = Convert.ToDouble(drtx["TAXONAMT"]).ToString("0.00");
                        temp.tax = Convert.ToDouble(drtx["TAXAMT"]).ToString("0.00");
                        lsttx.Add(temp);
                    }
                }
                bd.taxlist = lsttx;
                string  posids = "";
                DataSet dspos = global.GetDataset("Select * from POS_BILL_TRN_DATA where BILL_NO='" + billno.Replace("'", "''") + "'  and DT='" + Convert.ToDateTime(date).ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow drsrg in dspos.Tables[0].Rows)
                {
                    // Only the last matching bill row's POS id and fields are kept; with no row,
                    // posids stays empty and bd.billno stays null, which string concatenation
                    // turns into an empty value in the item query.
                    posids = drsrg["POSID"].ToString();
                    bd.billno = drsrg["BILL_NO"].ToString();
                    bd.time = Convert.ToDateTime(drsrg["Time"]).ToString("HH:mm");
                    bd.billamount = Convert.ToDouble(drsrg["Total"]).ToString("0.00");
                    bd.cashier = drsrg["uid"].ToString();
                    bd.steward = drsrg["stw"].ToString();
                    bd.billdate = Convert.ToDateTime(drsrg["dt"]).ToString("dd/MM/yyyy");
                    bd.billremark = drsrg["Remark"].ToString();
                    bd.cvr = drsrg["pax"].ToString();
                    bd.discamt =Convert.ToDouble(drsrg["disc"]);
                    bd.table = drsrg["tbl"].ToString();
                }


                DataSet dsitac = global.GetDataset("select * from pos_Item_trn_Data a, pos_item_mst b where a.itemid=b.id  and posid='" + posids + "'  and order_no in (select Order_no from pos_ORder_Trn_Data where posid='" + posids + "'   and Bill_No='" + bd.billno + "') ", "tbl");
                List<itemtrn> lstitm = new List<itemtrn>();
                foreach (DataRow dritac in dsitac.Tables[0].Rows)
                {
                    itemtrn temp = new itemtrn();
                    temp.itemqty = Convert.ToDouble(dritac["Item_Qty"]).ToString("0");
                    temp.itemrate = Convert.ToDouble(dritac["Item_Rate"]).ToString("0.00");
                    if (Convert.ToBoolean(dritac["Item_Open"]))
                    {
                        // Bill date is turned back from its dd/MM/yyyy display string with
                        // Convert.ToDateTime, so this lookup depends on the current culture
                        // reading that form.
                        DataSet dsiac = global.GetDataset("Select Item_Desc from POS_Item_Deviation where  POSID='" + posids + "' and Order_No='" + dritac["Order_No"].ToString() + "' and ItemID='" + dritac["ItemID"].ToString() + "' and S_No='" + dritac["S_No"].ToString() + "' and DT='" + Convert.ToDateTime(bd.billdate).ToString("yyyy/MM/dd") + "'", "tbl");
                        foreach (DataRow iac in dsiac.Tables[0].Rows)
                        {
                            temp.itemname = iac["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        temp.itemname = dritac["Item_desc"].ToString();
                    }
                    lstitm.Add(temp);

                }
                // Merges lines with equal names, summing quantities and keeping the first line's
                // rate: "Tea" with quantity 2 at 20.00 and "Tea" with quantity 1 at 25.00 become
                // one line of 3 at 20.00.
                List<itemtrn> groupitmlist = new List<itemtrn>();
                foreach (itemtrn t in lstitm)
                {
                    bool flag = false;
                    foreach (itemtrn tt in groupitmlist)
                    {
                        if (tt.itemname == t.itemname)
                        {
                            tt.itemqty = (Convert.ToDouble(tt.itemqty) + Convert.ToDouble(t.itemqty)).ToString("0");
                            flag = true;
                        }
                    }
                    if (flag == false)
                    {
                        itemtrn tt = new itemtrn();
                        tt.itemname = t.itemname;
                        tt.itemqty = t.itemqty;
                        tt.itemrate = t.itemrate;
                        groupitmlist.Add(tt);
                    }
                }
                // Header and footer are sent as empty strings.
                bd.billheader = "";
                bd.billfooter = "";
                bd.itmlist = groupitmlist;
                return bd;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }

        }
        /// <summary>
        /// Same shape as sendbilldetail, but read from the live POS tables for the bill currently
        /// open on a table with status B. Tax lines are collected across every STS 'B' bill of that
        /// table, while header fields come from the last such bill read.
        /// </summary>
        public billdetail sendTableDetailbill(string table)
        {
            try
            {
                billdetail bd = new billdetail();
                DataSet dstx = global.GetDataset("Select * from POS_Tax_trn a,pos_TaxCode b  where  a.taxid=b.id and Bill_no in(select  Bill_No from POS_Bill_Trn where tbl='" + table.Replace("'", "''") + "' and STS='B')", "tbl");
                List<taxtrn> lsttx = new List<taxtrn>();
                foreach (DataRow drtx in dstx.Tables[0].Rows)
                {
                    if (Convert.ToDouble(drtx["TAXAMT"]) != 0)
                    {
                        taxtrn temp = new taxtrn();
                        temp.taxname = drtx["TaxName"].ToString();
                        temp.taxable = Convert.ToDouble(drtx["TAXONAMT"]).ToString("0.00");
                        temp.tax = Convert.ToDouble(drtx["TAXAMT"]).ToString("0.00");
                        lsttx.Add(temp);
                    }
                }
                bd.taxlist = lsttx;
                string posids = "";
                DataSet dspos = global.GetDataset("Select * from POS_BILL_TRN where TBL='" + table.Replace("'", "''") + "'  and sts='B'", "tbl");
                foreach (DataRow drsrg in dspos.Tables[0].Rows)
                {
                    posids = drsrg["posid"].ToString();
                    bd.billno = drsrg["BILL_NO"].ToString();
                    bd.time = Convert.ToDateTime(drsrg["TIME"].ToString()).ToString("HH:mm");
                    bd.billamount = Convert.ToDouble(drsrg["Total"]).ToString("0.00");
                    bd.cashier = drsrg["uid"].ToString();
                    bd.steward = drsrg["stw"].ToString();
                    bd.billdate = Convert.ToDateTime(drsrg["dt"]).ToString("dd/MM/yyyy");
                    bd.billremark = drsrg["Remark"].ToString();
                    bd.cvr = drsrg["pax"].ToString();
                    bd.discamt = Convert.ToDouble(drsrg["disc"]);
                    bd.table = drsrg["tbl"].ToString();
                }


                // Items are limited to orders on this table, under the last bill's POS id, that
                // belong to that bill number.
                DataSet dsitm = global.GetDataset("select * from pos_Item_trn a, pos_item_mst b where a.itemid=b.id  and posid='" + posids + "'  and order_no in (select Order_no from pos_ORder_Trn where posid='" + posids + "'  and tbl='" + table.Replace("'", "''") + "' and Bill_No='" + bd.billno + "') ", "tbl");
                List<itemtrn> lstitm = new List<itemtrn>();
                foreach (DataRow drit in dsitm.Tables[0].Rows)
                {
                    itemtrn temp = new itemtrn();
                    temp.itemqty = Convert.ToDouble(drit["Item_Qty"]).ToString("0");
                    temp.itemrate = Convert.ToDouble(drit["Item_Rate"]).ToString("0.00");
                    if (Convert.ToBoolean(drit["Item_Open"]))
                    {
                        DataSet dsitmo = global.GetDataset("Select Item_Desc from POS_Item_Deviation where  POSID='" + posids + "' and Order_No='" + drit["Order_No"].ToString() + "' and ItemID='" + drit["ItemID"].ToString() + "' and S_No='" + drit["S_No"].ToString() + "' and DT='" + Convert.ToDateTime(bd.billdate).ToString("yyyy/MM/dd") + "'", "tbl");
                        foreach (DataRow dritmo in dsitmo.Tables[0].Rows)
                        {
                            temp.itemname = dritmo["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        temp.itemname = drit["Item_desc"].ToString();
                    }
                    lstitm.Add(temp);

                }
                List<itemtrn> groupitmlist = new List<itemtrn>();
                foreach (itemtrn t in lstitm)
                {
                    bool flag = false;
                    foreach (itemtrn tt in groupitmlist)
                    {
                        if (tt.itemname == t.itemname)
                        {
                            tt.itemqty = (Convert.ToDouble(tt.itemqty) + Convert.ToDouble(t.itemqty)).ToString("0");
                            flag = true;
                        }
                    }
                    if (flag == false)
                    {
                        itemtrn tt = new itemtrn();
                        tt.itemname = t.itemname;
                        tt.itemqty = t.itemqty;
                        tt.itemrate = t.itemrate;
                        groupitmlist.Add(tt);
                    }
                }

                bd.itmlist = groupitmlist;
                return bd;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;

            }

        }
        /// <summary>
        /// Lists the open orders (status O) on a table with their items. Header fields are
        /// overwritten per order, so the last order read supplies them. No try block here: an
        /// exception reaches senddata's catch, which logs it and sends no reply.
        /// </summary>
        public orderdetail sendTableDetailorder(string table)
        {

            orderdetail od = new orderdetail();
            DataSet dsav = global.GetDataset("select * from POS_ORDER_TRN a,POS_POS_MST b  where a.POSID=b.ID  and  Tbl = '" + table.Replace("'", "''") + "'  and  STS='O'", "tbl");

            foreach (DataRow drav in dsav.Tables[0].Rows)
            {
                od.cashier = drav["UID"].ToString();
                od.pos = drav["POS_DESC"].ToString();
                od.steward = drav["STW"].ToString();
                od.table = drav["TBL"].ToString();
                od.pax = drav["PAX"].ToString();
                // Items are matched by POS and order number with no date filter.
                DataSet dsall = global.GetDataset("select * from pos_Item_trn a, pos_item_mst b where a.itemid=b.id  and posid='" + drav["POSID"].ToString() + "'  and order_no='" + drav["ORDER_NO"].ToString() + "' ", "tbl");
                List<orderitem> lstitm = new List<orderitem>();
                foreach (DataRow dritac in dsall.Tables[0].Rows)
                {
                    orderitem temp = new orderitem();
                    temp.OrderNo = drav["ORDER_NO"].ToString();
                    temp.itemqty = Convert.ToDouble(dritac["Item_Qty"]).ToString("0");
                    temp.itemrate = Convert.ToDouble(dritac["Item_Rate"]).ToString("0.00");
                    if (Convert.ToBoolean(dritac["Item_Open"]))
                    {
                        DataSet dsall1 = global.GetDataset("Select Item_Desc from POS_Item_Deviation where  POSID='" + dritac["POSID"].ToString() + "' and Order_No='" + dritac["Order_No"].ToString() + "' and ItemID='" + dritac["ItemID"].ToString() + "' and S_No='" + dritac["S_No"].ToString() + "' and DT='" + Convert.ToDateTime(dritac["DT"]).ToString("yyyy/MM/dd") + "'", "tbl");
                        foreach (DataRow drall in dsall1.Tables[0].Rows)
                        {
                            temp.itemname = drall["Item_Desc"].ToString();
                        }
                    }
                    else
                    {
                        temp.itemname = dritac["Item_desc"].ToString();
                    }
                    lstitm.Add(temp);

                }
                od.lstitems = lstitm;
            }
            return od;
        }
        /// <summary>
        /// One entry per non-cancelled bill in the date range, sorted by date and bill number;
        /// taxes are the sum of the four tax columns computed in SQL. A NULL in any converted
        /// column throws and returns null.
        /// </summary>
        private List<billwisesale> senddailysale(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<billwisesale> lstbillsale = new List<billwisesale>();
                DataSet ds = global.GetDataset("select DT,Bill_No,Total,UID,Time,Taxable,NonTaxable,Disc,Tax1+Tax2+Tax3+Tax4 as taxes,Remark from POS_BILL_TRN_Data where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and STS<>'C' order by DT,Bill_No", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    billwisesale bs = new billwisesale();
                    bs.dt = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    bs.billno = dr["Bill_No"].ToString();
                    bs.billamount = Convert.ToDouble(dr["Total"]).ToString("0.00");
                    bs.taxable = Convert.ToDouble(dr["Taxable"]).ToString("0.00");
                    bs.taxfree = Convert.ToDouble(dr["NonTaxable"]).ToString("0.00");
                    bs.discount = Convert.ToDouble(dr["Disc"]).ToString("0.00");
                    bs.taxes = Convert.ToDouble(dr["taxes"]).ToString("0.00");
                    bs.billtime = Convert.ToDateTime(dr["Time"]).ToString("HH:mm");
                    bs.uid = dr["uid"].ToString();
                    bs.remark = dr["Remark"].ToString();
                    lstbillsale.Add(bs);
                }
                return lstbillsale;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Collects seven audit lists for a date range: order modifications, cancelled orders,
        /// non-chargeable orders, bill modifications, cancelled bills, discounted bills and
        /// reprints. The modification lists pair the first saved version (sno 1) with the live row,
        /// so old and new totals can be compared. Each listed row also costs one POS name lookup.
        /// Any exception drops the whole report and returns null.
        /// </summary>
        private auditdetail getauditdetail(DateTime fromdate, DateTime todate)
        {
            try
            {


                List<ordermodification> lstot = new List<ordermodification>();
                // Only unbilled order modifications are taken; sno=1 restricts each to its first
                // saved version.
                DataSet dso = global.GetDataset("select * from POS_ORDER_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and Bill_No is null and Sno=1 order by DT asc,Order_NO asc,SNO desc", "tbl");
                foreach (DataRow dr in dso.Tables[0].Rows)
                {
                    // Live row is matched on date, POS, order number and property, so each saved
                    // version normally pairs with one current row.
                    DataSet dso1 = global.GetDataset("Select * from POS_ORDER_TRN_Data where DT='" + Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and ORDER_No='" + dr["ORDER_No"].ToString() + "' and Property_ID='" + dr["Property_ID"].ToString() + "'", "tbl");
                    foreach (DataRow dr1 in dso1.Tables[0].Rows)
                    {
                        ordermodification om = new ordermodification();
                        om.date = Convert.ToDateTime(dr1["DT"]).ToString("dd/MM/yyyy");
                        om.orderno = dr1["Order_No"].ToString();
                        om.posname = findposName(dr1["POSID"].ToString());
                        om.tbl = dr1["Tbl"].ToString();
                        om.userid = dr1["UID"].ToString();
                        om.newamount = Convert.ToDouble(dr1["Total"]);
                        // Old amount from the saved version and new amount from the live row; for
                        // example 1200 changed to 950 reports old 1200 and new 950.
                        om.oldamount = Convert.ToDouble(dr["Total"]);
                        om.reason = dr1["Remark"].ToString();
                        lstot.Add(om);
                    }
                }
                List<ordercancellation> lstoc = new List<ordercancellation>();
                // Cancelled orders are live order rows with status C in the range.
                DataSet dsoc = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dsoc.Tables[0].Rows)
                {
                    ordercancellation oc = new ordercancellation();
                    oc.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    oc.orderno = dr["Order_No"].ToString();
                    oc.posname = findposName(dr["POSID"].ToString());
                    oc.amount = Convert.ToDouble(dr["Total"]);
                    oc.tbl = dr["Tbl"].ToString();
                    oc.userid = dr["UID"].ToString();
                    oc.reason = dr["Remark"].ToString();
                    lstoc.Add(oc);
                }

                List<nckot> lstoq = new List<nckot>();
                // Status Q rows are listed with their Comp_Guest value.
                DataSet dsoq = global.GetDataset("Select * from POS_ORDER_TRN_Data where sts='Q' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dsoq.Tables[0].Rows)
                {
                    nckot oq = new nckot();
                    oq.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    oq.orderno = dr["Order_No"].ToString();
                    oq.posname = findposName(dr["POSID"].ToString());
                    oq.tbl = dr["Tbl"].ToString();
                    oq.amount = Convert.ToDouble(dr["Total"]);
                    oq.userid = dr["UID"].ToString();
                    oq.ncgeust = dr["Comp_Guest"].ToString();
                    lstoq.Add(oq);
                }

                List<billmodification> lstbm = new List<billmodification>();
                // Bill modifications use the same first-version pairing as orders but include
                // every bill, with no bill-number filter.
                DataSet dsbm = global.GetDataset("select * from POS_BILL_TRN_MOD where DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and SNO=1 order by DT asc,Bill_NO asc", "tbl");
                foreach (DataRow dr in dsbm.Tables[0].Rows)
                {
                    DataSet dsbm1 = global.GetDataset("Select * from POS_BILL_TRN_Data where  DT='" + Convert.ToDateTime(dr["dt"]).ToString("yyyy/MM/dd") + "' and POSID='" + dr["POSID"].ToString() + "' and BILL_No='" + dr["Bill_No"].ToString() + "' and Property_ID='" + dr["Property_ID"].ToString() + "'", "tbl1");
                    foreach (DataRow dr1 in dsbm1.Tables[0].Rows)
                    {
                        billmodification bm = new billmodification();
                        bm.date = Convert.ToDateTime(dr1["DT"]).ToString("dd/MM/yyyy");
                        bm.billno = dr1["Bill_No"].ToString();
                        bm.posname = findposName(dr1["POSID"].ToString());
                        bm.userid = dr1["UID"].ToString();
                        bm.newamount = Convert.ToDouble(dr1["Total"]);
                        bm.oldamount = Convert.ToDouble(dr["Total"]);
                        bm.reason = dr1["Remark"].ToString();
                        lstbm.Add(bm);
                    }
                }
                List<cancelledbill> lstcnl = new List<cancelledbill>();
                DataSet dscnl = global.GetDataset("Select * from POS_BILL_TRN_Data where sts='C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dscnl.Tables[0].Rows)
                {
                    cancelledbill cnl = new cancelledbill();
                    cnl.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    cnl.billno = dr["Bill_No"].ToString();
                    cnl.posname = findposName(dr["POSID"].ToString());
                    // Cancelled bills may carry a NULL total; it is reported as 0 instead of
                    // failing.
                    if (dr["Total"].ToString() != "")
                        cnl.amount = Convert.ToDouble(dr["Total"]);
                    else
                        cnl.amount = 0;
                    cnl.userid = dr["UID"].ToString();
                    cnl.reason = dr["Remark"].ToString();
                    lstcnl.Add(cnl);
                }

                List<discountedbill> lstdbill = new List<discountedbill>();
                // Discounted bills are non-cancelled bills with a non-zero Disc.
                DataSet dsdiscbill = global.GetDataset("Select * from POS_BILL_TRN_Data where Disc<>0 and STS<>'C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                foreach (DataRow dr in dsdiscbill.Tables[0].Rows)
                {
                    discountedbill dbill = new discountedbill();
                    dbill.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    dbill.billno = dr["Bill_No"].ToString();
                    dbill.posname = findposName(dr["POSID"].ToString());
                    dbill.amount = Convert.ToDouble(dr["Total"]);
                    dbill.userid = dr["UID"].ToString();
                    dbill.discount = Convert.ToDouble(dr["DISC"]);
                    dbill.reason = dr["Remark"].ToString();
                    lstdbill.Add(dbill);
                }

                // Reprints come from the transaction log; both the reported date and time are
                // taken from its DT value, and Ref_No is reported as the bill number.
                DataSet dsrlog = global.GetDataset("Select * from POS_Transaction_Log where TRN='REPRINT' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and  DT<='" + todate.ToString("yyyy/MM/dd") + "' ", "tbl");
                List<reprintedbill> lstrbill = new List<reprintedbill>();
                foreach (DataRow dr in dsrlog.Tables[0].Rows)
                {
                    reprintedbill rl = new reprintedbill();
                    rl.date = Convert.ToDateTime(dr["DT"]).ToString("dd/MM/yyyy");
                    rl.time = Convert.ToDateTime(dr["DT"]).ToString("HH:mm");
                    rl.userid = dr["UID"].ToString();
                    rl.ipadd = dr["IPADD"].ToString();
                    rl.billno = dr["Ref_No"].ToString();
                    lstrbill.Add(rl);
                }
                auditdetail ad = new auditdetail();
                ad.lstordermodification = lstot;
                ad.lstordercancellation = lstoc;
                ad.lstnckot = lstoq;
                ad.lstbillmodification = lstbm;
                ad.lstcancelledbill = lstcnl;
                ad.lstdiscountedbill = lstdbill;
                ad.lstreprintedbill = lstrbill;
                return ad;
            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }


        }
        /// <summary>
        /// Returns the POS description for an id, or an empty string when it has no match; one
        /// query per call.
        /// </summary>
        private string findposName(string poscode)
        {
            string posname = "";
            DataSet dspos = global.GetDataset("select POS_DESC from POS_POS_MST where ID='" + poscode + "'", "tbl");
            foreach (DataRow drm in dspos.Tables[0].Rows)
            {
                posname = drm["POS_DESC"].ToString();

            }
            return posname;

        }
        /// <summary>
        /// Builds an item-wise menu summary for non-cancelled orders in the range, accumulating
        /// quantities per item id. A line counts as non-chargeable when its status is Q or its
        /// discount is 100; otherwise it adds to sold quantity. Example: lines of 3 sold, 1 at 100
        /// percent discount and 2 sold for one item give soldqty 5 and ncqty 1. Name, category,
        /// group and rate come from the first line seen for the item.
        /// </summary>
        private List<menusummary> sendcorpMenureport(DateTime fromdate, DateTime todate)
        {
            try
            {
                List<menusummary> lst = new List<menusummary>();
                DataSet ds = global.GetDataset("select ITEMID,d.ITEM_DESC,b.CAT_DESC,c.GRP_DESC,a.ITEM_QTY,a.ITEM_RATE,a.ITEM_DISC,a.STS from POS_Item_trn_Data a,POS_ITEM_MST d,POS_CAT_MST b,POS_Group_Mst c where a.ITEMID=d.ID and d.catid=b.id and b.GRPID=c.ID and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and Order_No in(Select Order_No from POS_ORDER_TRN_DATA where STS<>'C' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "')", "tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    bool flag = false;
                    // Linear search through the items collected so far; matching is by item id
                    // compared as text.
                    foreach (menusummary ms in lst)
                    {
                        if (ms.itemid.ToString() == dr["ItemId"].ToString())
                        {
                            flag = true;
                            if (dr["STS"].ToString() == "Q" || Convert.ToDouble(dr["ITEM_DISC"]) == 100)
                            {
                                ms.ncqty = ms.ncqty + Convert.ToDouble(dr["Item_Qty"]);
                            }
                            else
                            {
                                ms.soldqty = ms.soldqty + Convert.ToDouble(dr["Item_Qty"]);
                            }
                        }
                    }
                    if (flag == false)
                    {
                        menusummary tp = new menusummary();
                        tp.itemid = Convert.ToInt32(dr["ItemID"]);
                        tp.itemname = dr["Item_Desc"].ToString();
                        tp.catname = dr["Cat_Desc"].ToString();
                        tp.groupname = dr["Grp_Desc"].ToString();
                        tp.itemrate = Convert.ToDouble(dr["Item_Rate"]);
                        if (dr["STS"].ToString() == "Q" || Convert.ToDouble(dr["ITEM_DISC"]) == 100)
                        {
                            tp.soldqty = 0;
                            tp.ncqty = Convert.ToDouble(dr["Item_Qty"]);

                        }
                        else
                        {
                            tp.ncqty = 0;
                            tp.soldqty = Convert.ToDouble(dr["Item_Qty"]);
                        }
                        lst.Add(tp);
                    }

                }

                return lst;

            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());

                return null;
            }
        }
        /// <summary>
        /// Builds the sales summary for a range: one aggregate sale row over non-cancelled bills,
        /// tax totals per tax name and collections per settlement type. The complimentary value is
        /// the item value (quantity times rate) of status Q lines. Any exception returns null.
        /// </summary>
        private salesummary sendcorpSalesummaryreport(DateTime fromdate, DateTime todate)
        {
            try
            {
                double val = 0;
                DataSet dsnc = global.GetDataset("select sum(item_qty*item_rate) from POS_Item_trn_Data where STS='Q' and DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow drnc in dsnc.Tables[0].Rows)
                {
                    // A NULL sum, when no Q lines exist, leaves the complimentary value at 0.
                    if (drnc[0].ToString()!="")
                    val = Convert.ToDouble(drnc[0]);
                }
                // Aggregates without GROUP BY return exactly one row even when no bills match, so
                // NULL sums are expected and handled field by field below.
                DataSet ds = global.GetDataset("select count(Bill_no) as bills,sum(Total) as totalsales,sum(sub_Total-disc) as netsales,sum(DISC) as discount,sum(Tax1+Tax2+Tax3+Tax4) as Tax,sum(pax) as pax from POS_BILL_TRN_Data  where  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' and STS<>'C'", "tbl");
                List<sale> lstsales = new List<sale>();
                foreach (DataRow drsrg in ds.Tables[0].Rows)
                {
                    sale sl = new sale();
                    if (drsrg["bills"].ToString() != "") 
                    sl.totalbills = Convert.ToInt32(drsrg["bills"]).ToString("0");
                    else sl.totalbills = "0";
                    if (drsrg["totalsales"].ToString() != "") 
                    sl.totalsales = Convert.ToDouble(drsrg["totalsales"]).ToString("0.00");
                    else sl.totalsales = "0.00";
                    if (drsrg["netsales"].ToString() != "")
                        sl.netsale = Convert.ToDouble(drsrg["netsales"]).ToString("0.00");
                        else sl.netsale = "0.00";
                    if (drsrg["discount"].ToString() != "")
                        sl.totaldiscount = Convert.ToDouble(drsrg["discount"]).ToString("0.00");
                    else sl.totaldiscount = "0.00";
                    if (drsrg["Tax"].ToString() != "")
                        sl.totaltax = Convert.ToDouble(drsrg["Tax"]).ToString("0.00");
                    else sl.totaltax = "0.00";
                    if (drsrg["pax"].ToString() != "")
                        sl.totalcovers =Convert.ToInt32(drsrg["pax"]).ToString("0");
                    else sl.totalcovers = "0";
                    // Average per cover is net sales divided by covers, for example 4500.00 over
                    // 30 covers gives "150.00"; with zero covers the net sales figure itself is
                    // reported to avoid dividing by zero.
                    if (Convert.ToDouble(sl.totalcovers) == 0)
                        sl.apc = sl.netsale;
                    else
                        sl.apc = (Convert.ToDouble(sl.netsale) / Convert.ToDouble(sl.totalcovers)).ToString("0.00");
                    sl.compsale = val.ToString("0.00");
                    lstsales.Add(sl);

                }
                // Taxable amount and tax are summed per tax name over the date range, with no
                // bill-status filter.
                DataSet dstax = global.GetDataset("select sum(TAXONAMT) as taxable,sum(TaxAmt) as tax,TAXNAME from POS_TAX_TRN_DATA a,POS_TAXCODE b where a.TAXID=b.ID and  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' group by TAXNAME", "tbl");
                List<Tax> tax = new List<Tax>();
                foreach (DataRow drtax in dstax.Tables[0].Rows)
                {
                    Tax tx = new Tax();
                    tx.taxname = drtax["TAXNAME"].ToString();
                    if (drtax["taxable"].ToString() != "")
                        tx.taxonamt = Convert.ToDouble(drtax["taxable"]).ToString("0.00");
                    else
                        tx.taxonamt = "0";
                    if (drtax["tax"].ToString() != "")
                        tx.tax = Convert.ToDouble(drtax["tax"]).ToString("0.00");
                    else
                        tx.tax = "0";
                    tax.Add(tx);

                }
                // Collections are summed per settlement description over the range.
                DataSet dscoll = global.GetDataset("select sum(Amount) as Amt,SETT_DESC from POS_REC_TRN_DATA a,POS_SETTLEMENT_MST b where a.SETTID=b.ID and  DT>='" + fromdate.ToString("yyyy/MM/dd") + "' and DT<='" + todate.ToString("yyyy/MM/dd") + "' group by SETT_DESC", "tbl");
                List<collection> col = new List<collection>();
                foreach (DataRow drcol in dscoll.Tables[0].Rows)
                {
                    collection cc = new collection();
                    cc.settname = drcol["SETT_DESC"].ToString();
                    if (drcol["Amt"].ToString() != "")
                        cc.settamount = Convert.ToDouble(drcol["Amt"]).ToString("0.00");
                    else cc.settamount = "0";
                    col.Add(cc);

                }
                salesummary sto = new salesummary();
                sto.lstsale = lstsales;
                sto.lsttax = tax;
                sto.lstcollection = col;

                return sto;

            }
            catch (Exception ex)
            {
                writelog(ex.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// Classifies one table: blue when it has a bill with status B, with stw set to "Amount: "
        /// and that bill's total; otherwise yellow when an open order exists, with stw set to
        /// "Server: " and the steward. A table with neither stays white and "Vacant". Amounts use
        /// the default number format.
        /// </summary>
        private Color findcolor(string tableNo, string posid,  out string stw)
        {   stw = "Vacant";
            Color val = Color.White;
            DataSet ds = global.GetDataset("select sts,Total from POS_BILL_TRN where  POSID='" + posid + "' AND STS='B' and tbl='" + tableNo + "'", "tbl");
            if (ds.Tables[0].Rows.Count > 0)
            {
                val = Color.Blue;
                // Only the first billed row's total is shown even if several match.
                stw = "Amount: "+Convert.ToDouble(ds.Tables[0].Rows[0]["Total"]).ToString();
                
            }
            else
            {
                // The query already limits rows to status O, so any returned row turns the table
                // yellow; the steward shown is the last row's.
                DataSet ds1 = global.GetDataset("select sts,stw from POS_ORDER_TRN where  POSID='" + posid + "' and tbl='" + tableNo + "' and STS='O'", "tbl");
                foreach (DataRow dr in ds1.Tables[0].Rows)

                {
                    if (dr["sts"].ToString() == "O")
                    {
                        val = Color.Yellow;
                    }
                    stw = "Server: " + dr["stw"].ToString();
                }
            }
            return val;
        }
        /// <summary>
        /// Lists every table that is not vacant, with outlet, section, status colour and steward
        /// text. The left joins keep tables whose POS or floor is missing, leaving those names
        /// empty. Each table costs one or two extra queries in findcolor. No try block, so a
        /// failure reaches senddata's catch and no reply is sent.
        /// </summary>
        private List<TableStatus> sendTableStatus()
        {
            List<TableStatus> lst = new List<TableStatus>();
            DataSet ds = global.GetDataset("select a.POSID,POS_DESC,Floor_Desc,Table_No from POS_Table_Mst a left outer join POS_POS_MSt b on a.POSID=b.ID left outer join POS_Floor_Mst c on a.Floor=c.ID", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                TableStatus tb = new TableStatus();
                tb.outletname = dr["POS_DESC"].ToString();
                tb.section = dr["Floor_Desc"].ToString();
                tb.tableno = dr["Table_No"].ToString();
                string stw = "";
                tb.tablestatus = findcolor(dr["Table_No"].ToString(), dr["Posid"].ToString(),out stw);
                // A trailing space is appended to the steward text.
                tb.steward = stw+" ";
                // White means neither a billed nor an open order was found, so vacant tables are
                // left out of the list.
                if (tb.tablestatus != Color.White)
                lst.Add(tb);
            }
            return lst;
        }
        /// <summary>
        /// Builds a live sales dashboard from the current (non-_Data) POS tables with no date
        /// filter, except the modified-bill count, which uses today's date. Totals cover bills,
        /// settled and pending amounts, open-order value and tables, void orders and bills,
        /// complimentary value, card movements and payments per settlement type. Any exception
        /// returns null.
        /// </summary>
        private currentsale sendcurrentsale()
        {
            try
            {
                double billamt = 0, itemamt = 0, totdisc = 0, comp = 0, newcard = 0, reccard = 0, refcard = 0;
                int totaltables = 0, totalbills = 0, voidorder = 0, voidbill = 0, totalcover = 0, modbill = 0;
                string settled = "0";
                string pending = "0";
                double avgsale = 0;
                double subtotal = 0;
                // One aggregate row over non-cancelled bills: total, count, discount, covers and
                // subtotal; each column is checked for NULL separately.
                DataSet ds = global.GetDataset("Select sum(Total),Count(Bill_No),sum(disc),sum(Pax),sum(sub_total) from POS_bill_trn where sts<>'C'", "Tbl");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr[0].ToString() != "")
                        billamt = Convert.ToDouble(dr[0].ToString());
                    if (dr[1].ToString() != "")
                        totalbills = Convert.ToInt32(dr[1].ToString());
                    if (dr[2].ToString() != "")
                        totdisc = Convert.ToDouble(dr[2].ToString());
                    if (dr[3].ToString() != "")
                        totalcover = Convert.ToInt32(dr[3].ToString());
                    if (dr[4].ToString() != "")
                        subtotal = Convert.ToDouble(dr[4].ToString());
                }
                // Average per cover is net of discount: subtotal 10000 with discount 500 over 38
                // covers gives 250.00; zero covers reports 0.
                if (totalcover != 0)
                    avgsale = (subtotal - totdisc) / totalcover;
                else
                    avgsale = 0;
                // Settled is the total of status P bills and pending the total of status B bills,
                // both kept as two-decimal strings defaulting to "0".
                DataSet dssettdet = global.GetDataset("Select sum(Total) from POS_bill_trn where sts='P'", "Tbl");
                foreach (DataRow drp in dssettdet.Tables[0].Rows)
                {
                    if (drp[0].ToString() != "")
                        settled = Convert.ToDouble(drp[0]).ToString("0.00");
                }

                DataSet dspenddet = global.GetDataset("Select sum(Total) from POS_bill_trn where sts='B'", "Tbl");
                foreach (DataRow drb in dspenddet.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        pending = Convert.ToDouble(drb[0]).ToString("0.00");
                }
                // Pending amount is the undiscounted item value (rate times quantity) of all lines
                // on open orders, not a bill total.
                DataSet dsitmdet = global.GetDataset("Select sum(Item_Rate*Item_Qty) as Amt from POS_ITEM_TRN where Order_no in (select Order_No from POS_ORDER_TRN where STS='O')", "tbl");
                foreach (DataRow drb in dsitmdet.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        itemamt = Convert.ToDouble(drb[0].ToString());
                }
                // Counts distinct table values among open orders, so two open orders on one table
                // count once.
                DataSet dstable = global.GetDataset("Select count(distinct Tbl)  from POS_ORDER_TRN where STS='O'", "tbl");
               
                foreach (DataRow drt in dstable.Tables[0].Rows)
                {
                    if (drt[0].ToString() != "")
                        totaltables = Convert.ToInt32(drt[0].ToString());
                }
                DataSet dsvoidorder = global.GetDataset("Select count(Order_No)  from POS_ORDER_TRN where STS='C'", "tbl");
                foreach (DataRow drb in dsvoidorder.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        voidorder = Convert.ToInt32(drb[0].ToString());
                }
                DataSet dsvoidbill = global.GetDataset("Select count(Bill_No)  from POS_Bill_TRN where STS='C'", "tbl");
                foreach (DataRow drb in dsvoidbill.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        voidbill = Convert.ToInt32(drb[0].ToString());
                }
                DataSet dsnc = global.GetDataset("select sum(item_Qty*Item_Rate) as amt from POS_item_trn where Order_No in(Select Order_No from POS_order_trn where STS='Q')", "tbl");
                foreach (DataRow drb in dsnc.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        comp = Convert.ToDouble(drb[0].ToString());
                }
                // Counts bill modification rows dated today by the service clock, in the same
                // yyyy/MM/dd form used elsewhere.
                DataSet dsbmod = global.GetDataset("select distinct count(Bill_No) as bills from POS_BILL_trn_MOD where DT='" + DateTime.Now.ToString("yyyy/MM/dd") + "'", "tbl");
                foreach (DataRow drb in dsbmod.Tables[0].Rows)
                {
                    if (drb[0].ToString() != "")
                        modbill = Convert.ToInt32(drb[0].ToString());
                }

                currentsale cs = new currentsale();
                cs.billamount = billamt.ToString("0.00");
                cs.bills = totalbills.ToString();
                cs.pendingtables = totaltables.ToString();
                cs.pendingamount = itemamt.ToString("0.00");
                cs.totaldiscount = totdisc.ToString("0.00");
                cs.complimentary = comp.ToString("0.00");
                cs.voidbills = voidbill.ToString();
                cs.voidorders = voidorder.ToString();
                cs.settled = settled;
                cs.pending = pending;
                cs.cover = totalcover.ToString();
                cs.apc = avgsale.ToString("0.00");
                cs.modbills = modbill.ToString();
                // New and Rec card totals sum the Rec column, while the Ref total sums the Pay
                // column.
                DataSet dspen = global.GetDataset("select sum(Rec) from POS_CARD_TRN where Head='New'", "tbl");
                foreach (DataRow drp in dspen.Tables[0].Rows)
                {
                    if (drp[0].ToString() != "")
                        newcard = Convert.ToDouble(drp[0]);
                }
                DataSet dscar = global.GetDataset("select sum(Rec) from POS_CARD_TRN where Head='Rec'", "tbl");
                foreach (DataRow drc in dscar.Tables[0].Rows)
                {
                    if (drc[0].ToString() != "")
                        reccard = Convert.ToDouble(drc[0]);
                }
                DataSet dsref = global.GetDataset("select sum(Pay) from POS_CARD_TRN where Head='Ref'", "tbl");
                foreach (DataRow drr in dsref.Tables[0].Rows)
                {
                    if (drr[0].ToString() != "")
                        refcard = Convert.ToDouble(drr[0]);
                }
                cs.newcard = newcard.ToString("0.00");
                cs.reccard = reccard.ToString("0.00");
                cs.refcard = refcard.ToString("0.00");
                // Payment totals per settlement description, with a NULL sum reported as "0".
                DataSet dspay = global.GetDataset("Select sum(Amount) as Amt,SETT_DESC from POS_REC_TRN a, POS_SETTLEMENT_MST b where a.SETTID=b.ID group by SETT_DESC", "tbl");

                List<paymentdetails> lstpay = new List<paymentdetails>();
                foreach (DataRow drp in dspay.Tables[0].Rows)
                {
                    paymentdetails py = new paymentdetails();
                    py.paymode = drp["SETT_DESC"].ToString();
                    if (drp["Amt"].ToString() != "")
                        py.amount = Convert.ToDouble(drp["Amt"]).ToString("0.00");
                    else
                        py.amount = "0";
                    lstpay.Add(py);
                }
                cs.paymentdetail = lstpay;
                return cs;
            }
            catch (Exception ex)
            {
                writelog("SendCurrentSale Ex:" + ex.Message.ToString());
                return null;
            }

        }
        /// <summary>
        /// Aborts the background thread, which otherwise never leaves its 30-second poll loop.
        /// </summary>
        protected override void OnStop()
        {
            check.Abort();
        }
        /// <summary>
        /// Releases components when disposing and it is non-null, then lets the base class release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the event log component and sets the service name; BeginInit and EndInit bracket
        /// the set-up so the component applies its settings as one batch.
        /// </summary>
        void InitializeComponent()
        {
            // 
            // eventLog1
            // 
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();

            this.ServiceName = "Service1";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();

        }
    }

}

/*
 * Sends each request code to the running service through the hub, as the owners' app does, and
 * compares the report it returns against fixed expected rows. F flattens a JSON object into one
 * pipe-joined string of chosen properties, so a whole row is checked in one assertion, and All
 * does the same for each element of an array. Every test in the class shares one Service fixture,
 * so all of them talk to the same running service and database. Some tests also start extra copies
 * of the service, kill and restart the hub, or send bad input to it.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;
using static BelvaTia.Tests.Service;

namespace BelvaTia.Tests;

// One test a job, asked through the hub as the owners' app asks, checked against tests/data.sql; then the rules.
public class JobTests(Service service) : IClassFixture<Service>
{
    /// <summary>
    /// Reads each named property in turn and joins the values with '|'. The `is var v` pattern
    /// always matches; it only binds v. JSON numbers go through GetDouble and an invariant-culture
    /// ToString, so a numeric 660.00 prints as "660" and 12.50 as "12.5", while string values keep
    /// their text. That is why some expected amounts carry two decimals and others none. A name
    /// that is not present throws from GetProperty and fails the test.
    /// </summary>
    static string F(JsonElement e, params string[] names) => string.Join("|", names.Select(n => e.GetProperty(n) is var v &&
        v.ValueKind == JsonValueKind.Number ? v.GetDouble().ToString(CultureInfo.InvariantCulture) : v.ToString()));
    /// <summary>
    /// Orders rows by ordinal comparison, so an assertion does not depend on the order the rows
    /// arrive in; for example "Card|400.00" sorts before "Cash|230.00" because 'r' &lt; 's'.
    /// </summary>
    static string[] Sorted(IEnumerable<string> rows) => rows.Order(StringComparer.Ordinal).ToArray();
    /// <summary>
    /// Flattens each array element with F and keeps the order the elements were sent in; a value
    /// that is not a JSON array makes EnumerateArray throw.
    /// </summary>
    static string[] All(JsonElement list, params string[] names) => list.EnumerateArray().Select(e => F(e, names)).ToArray();

    [Fact]
    public async Task Start_AnswersAsTheClientIdReadFromPosComp()
    {
        // Any answer at all shows that the service has connected; after that, the log must contain
        // its first step and a connection line that starts with the client id the hub routes
        // requests to.
        await Answer("RS");
        var log = service.Log();
        Assert.Contains("Step1", log);
        Assert.Contains(ClientId + " Connected to server...", log);
    }

    /// <summary>
    /// Takes the pid that mono-service wrote into the copy's lock file and splits
    /// /proc/&lt;pid&gt;/stat on spaces. Indexes 13 and 14 (fields 14 and 15) are user and system
    /// time in clock ticks; their sum is divided by 100 as ticks per second.
    /// </summary>
    static double CpuSeconds(string dir) => File.ReadAllText($"/proc/{File.ReadAllText(dir + "/service.lock").Trim()}/stat")
        .Split(' ')[13..15].Sum(double.Parse) / 100;

    [Fact]
    public async Task Start_BadSettingsFailTheStart_AWaitingServiceStopsAndItsWatchdogRests()
    {
        // The first three startup.sys lines, which every copy shares; "few" gets only these, and
        // the others append their own credentials and hub URL.
        const string sys = "BelvaTia SmartService\nbelvatia_test\n127.0.0.1,14330\n";
        string few = service.StartCopy("few", sys);
        // refused uses a password the database rejects, nohub points at port 5199 where no hub is
        // served, and url drops the colon after "http", so that URL does not parse.
        string refused = service.StartCopy("refused", sys + "belvatia\nwrong\n" + HubUrl + "\n");
        string nohub = service.StartCopy("nohub", sys + "belvatia\nbelvatia\nhttp://127.0.0.1:5199/notificationhub\n");
        string url = service.StartCopy("url", sys + "belvatia\nbelvatia\nhttp//127.0.0.1:5100/notificationhub\n");
        try
        {
            // Eight seconds for all four copies to read their settings and reach the states
            // checked below.
            await Task.Delay(8000);
            // too few lines: the start fails once, and the service ends with its lock file gone
            Assert.Single(Regex.Matches(service.Log(few), "Onstart:"));
            Assert.False(File.Exists(few + "/service.lock"));
            // a hub URL that does not parse leaves no connection: the watchdog still waits between its checks
            double cpu = CpuSeconds(url);
            await Task.Delay(5000);
            Assert.True(CpuSeconds(url) - cpu < 1, "the watchdog spins");
            // a database that refuses the login, a hub that does not answer: the start has returned while they are
            // waited for, so a stop ends the service through OnStop
            string[] pids = [File.ReadAllText(refused + "/service.lock").Trim(), File.ReadAllText(nohub + "/service.lock").Trim()];
            // Both pids get their signal in one kill; the seven-second sleep runs in the same
            // shell call, so the stops have time to finish before the logs, lock files and /proc
            // entries are checked.
            service.Shell($"kill {string.Join(' ', pids)}; sleep 7");
            Assert.Contains("getsqldata: Login failed", service.Log(refused));
            Assert.Contains("Unable to connect to server", service.Log(nohub));
            Assert.False(File.Exists(refused + "/service.lock") || File.Exists(nohub + "/service.lock"));
            // If /proc still has an entry for either pid, that process outlived its stop.
            Assert.All(pids, pid => Assert.False(Directory.Exists("/proc/" + pid), "the service goes on after its stop"));
        }
        finally { service.Shell($"kill $(cat {few}/service.lock {refused}/service.lock {nohub}/service.lock {url}/service.lock)", check: false); }
    }

    [Fact]
    public async Task Reconnect_AnswersAgainAfterTheHubComesBack()
    {
        // Starts the hub stub again on the same port, in a new session detached from this shell,
        // with its output in the run folder's log and its pid rewritten for the next kill.
        const string hub = "setsid dotnet stubs/NotificationHub/bin/Debug/net10.0/NotificationHub.dll --urls http://127.0.0.1:5100 " +
                           "> \"$BELVATIA_RUN/Doc/hub.log\" 2>&1 < /dev/null & echo $! > \"$BELVATIA_RUN/hub.pid\"";
        // Makes sure the service is connected before the hub is taken away.
        await Answer("RS");
        // A three-second outage, shorter than the connection's own retries; TS must still answer
        // afterwards.
        service.Shell("kill $(cat \"$BELVATIA_RUN/hub.pid\"); sleep 3");
        service.Shell(hub);
        Assert.Equal("T1|T2", string.Join("|", All(await Answer("TS"), "tableno")));
        // longer than the connection's own retries: the watchdog and the closed connection's handler both start
        // again, and one connection, not two, answers once the hub is back
        service.Shell("kill $(cat \"$BELVATIA_RUN/hub.pid\"); sleep 90");
        service.Shell(hub);
        await Task.Delay(45000);
        // With settle 2, Ask keeps listening for two seconds after the answer and asserts that
        // exactly one RecMsg came, so two live connections would fail here.
        Assert.Equal("2", F(await Answer("RS", 2), "bills"));
    }

    [Fact]
    public async Task RS_RunningSaleOfTheOpenDay()
    {
        var rs = await Answer("RS");
        // The figures agree with each other: settled 630.00 plus pending 1155.00 gives billamount
        // 1785.00, and the payment rows below (400.00 + 230.00) add up to settled.
        Assert.Equal("1785.00|2|1|590.00|30.00|240.00|1|1|630.00|1155.00|5|340.00|1|600.00|200.00|150.00",
            F(rs, "billamount", "bills", "pendingtables", "pendingamount", "totaldiscount", "complimentary", "voidbills",
                "voidorders", "settled", "pending", "cover", "apc", "modbills", "newcard", "reccard", "refcard"));
        Assert.Equal(["Card|400.00", "Cash|230.00"], Sorted(All(rs.GetProperty("paymentdetail"), "paymode", "amount")));
    }

    [Fact]
    public async Task TS_BilledTableBlueOpenOrderYellowVacantLeftOut()
    {
        // Only T1 and T2 come back. The steward column holds the amount for the billed table and
        // the server's name for the open order, each with a trailing space.
        Assert.Equal(["Restaurant|Ground|T1|Blue|Amount: 1155 ", "Restaurant|Ground|T2|Yellow|Server: Sunil "],
            All(await Answer("TS"), "outletname", "section", "tableno", "tablestatus", "steward"));
    }

    [Fact]
    public async Task TD_PendingBillWithNonZeroTaxesGroupedItemsAndOpenItemNames()
    {
        var td = await Answer("TD#T1");
        Assert.Equal("B1|13:45|1155.00|cashier1|Ravi|10/12/2026|Birthday|2|30|T1",
            F(td, "billno", "time", "billamount", "cashier", "steward", "billdate", "billremark", "cvr", "discamt", "table"));
        Assert.Equal(["CGST|1100.00|27.50", "SGST|1100.00|27.50"], All(td.GetProperty("taxlist"), "taxname", "taxable", "tax"));
        // The items come to 3×250 + 80 + 300 = 1130; less discamt 30, that is the 1100.00 taxable
        // in each tax row, and adding 27.50 twice gives billamount 1155.00.
        Assert.Equal(["Paneer Tikka|3|250.00", "Lime Soda|1|80.00", "Chef Special Thali|1|300.00"],
            All(td.GetProperty("itmlist"), "itemname", "itemqty", "itemrate"));
    }

    [Fact]
    public async Task TO_OpenOrderOfTheTable()
    {
        var to = await Answer("TO#T2");
        Assert.Equal("cashier1|Restaurant|Sunil|T2|4", F(to, "cashier", "pos", "steward", "table", "pax"));
        // Both lines carry order number O2, the table's open order, and keep the order the service
        // sent.
        Assert.Equal(["O2|Dal Makhani|2|220.00", "O2|Birthday Cake|1|150.00"],
            All(to.GetProperty("lstitems"), "OrderNo", "itemname", "itemqty", "itemrate"));
    }

    [Fact]
    public async Task BS_BillWiseSalesLeaveOutCancelledBills()
    {
        // B101 is taxable 700 plus taxes 35 = 735, and B102 is 660 + 33 = 693. Dates come back as
        // dd/MM/yyyy, although the request sends yyyy-MM-dd.
        Assert.Equal(["08/12/2026|B101|735.00|700.00|20.00|20.00|35.00|20:45|cashier1|Regular",
                      "09/12/2026|B102|693.00|660.00|0.00|0.00|33.00|14:30|cashier1|Rate corrected"],
            All(await Answer("BS#2026-12-08#2026-12-09"), "dt", "billno", "billamount", "taxable", "taxfree", "discount",
                "taxes", "billtime", "uid", "remark"));
    }

    [Fact]
    public async Task SS_SalesSummaryTaxesAndCollection()
    {
        var ss = await Answer("SS#2026-12-08#2026-12-09");
        // totalsales 1428.00 is 735 + 693 from BS, netsale 1360.00 is 700 + 660, totaltax 68 is 35
        // + 33, and apc 226.67 is 1360 / 6 covers, rounded.
        Assert.Equal(["2|1428.00|1360.00|20.00|68.00|6|226.67|220.00"], All(ss.GetProperty("lstsale"), "totalbills",
            "totalsales", "netsale", "totaldiscount", "totaltax", "totalcovers", "apc", "compsale"));
        // 34.00 on 1360.00 is 2.5% for each of CGST and SGST. Service Tax has a base of 700.00 but
        // no tax.
        Assert.Equal(["CGST|1360.00|34.00", "SGST|1360.00|34.00", "Service Tax|700.00|0.00"],
            Sorted(All(ss.GetProperty("lsttax"), "taxname", "taxonamt", "tax")));
        // The collection rows add up to totalsales: 693 + 735 = 1428.
        Assert.Equal(["Card|693.00", "Cash|735.00"], Sorted(All(ss.GetProperty("lstcollection"), "settname", "settamount")));
    }

    [Fact]
    public async Task MS_NcOrdersAndFullDiscountCountAsNc()
    {
        // Because the sort is ordinal on the whole string, "9|Open Food" comes last after the
        // single-digit ids 1 to 3.
        Assert.Equal(["1|Paneer Tikka|Starters|Food|250|2|0", "2|Dal Makhani|Mains|Food|220|3|1",
                      "3|Lime Soda|Soft Drinks|Beverage|80|0|4", "9|Open Food|Mains|Food|220|1|0"],
            Sorted(All(await Answer("MS#2026-12-08#2026-12-09"), "itemid", "itemname", "catname", "groupname", "itemrate",
                "soldqty", "ncqty")));
    }

    [Fact]
    public async Task AU_AuditOfTheRange()
    {
        var au = await Answer("AU#2026-12-08#2026-12-09");
        // Each audit list is checked separately. The bill modification row for B102 (798 to 693)
        // matches the BM report for the same bill.
        Assert.Equal(["09/12/2026|O104|Restaurant|T1|cashier1|660|760|Qty changed"], All(au.GetProperty("lstordermodification"),
            "date", "orderno", "posname", "tbl", "userid", "newamount", "oldamount", "reason"));
        Assert.Equal(["08/12/2026|O102|T2|cashier2|160|Guest left"], All(au.GetProperty("lstordercancellation"),
            "date", "orderno", "tbl", "userid", "amount", "reason"));
        Assert.Equal(["09/12/2026|O103|T3|220|GM Guest"], All(au.GetProperty("lstnckot"),
            "date", "orderno", "tbl", "amount", "ncgeust"));
        Assert.Equal(["09/12/2026|B102|cashier1|693|798|Rate corrected"], All(au.GetProperty("lstbillmodification"),
            "date", "billno", "userid", "newamount", "oldamount", "reason"));
        Assert.Equal(["09/12/2026|B103|315|Wrong table"], All(au.GetProperty("lstcancelledbill"),
            "date", "billno", "amount", "reason"));
        Assert.Equal(["08/12/2026|B101|735|20"], All(au.GetProperty("lstdiscountedbill"),
            "date", "billno", "amount", "discount"));
        Assert.Equal(["08/12/2026|16:05|cashier1|TILL-2|B101"], All(au.GetProperty("lstreprintedbill"),
            "date", "time", "userid", "ipadd", "billno"));
    }

    [Fact]
    public async Task DI_SB_CB_ClosedBillDetail()
    {
        // All three codes must return the same report for bill B101.
        foreach (var code in new[] { "DI", "SB", "CB" })
        {
            var bill = await Answer(code + "#B101#2026-12-08");
            // The items come to 2×250 + 220 = 720; less discamt 20, that is 700.00 taxable, and
            // with 17.50 twice the total is 735.00, the same as B101 in BS.
            Assert.Equal("B101|20:45|735.00|Ravi|08/12/2026|2|20", F(bill, "billno", "time", "billamount", "steward", "billdate", "cvr", "discamt"));
            Assert.Equal(["CGST|700.00|17.50", "SGST|700.00|17.50"], All(bill.GetProperty("taxlist"), "taxname", "taxable", "tax"));
            Assert.Equal(["Paneer Tikka|2|250.00", "Kids Meal|1|220.00"], All(bill.GetProperty("itmlist"), "itemname", "itemqty", "itemrate"));
        }
    }

    [Fact]
    public async Task CO_CC_ClosedOrderDetail()
    {
        var co = await Answer("CO#O102#2026-12-08");
        // O102 has an empty narration, so two pipes meet between pos and remark.
        Assert.Equal("O102|08/12/2026|cashier2|20:30|Restaurant||Guest left|Sunil|T2|2",
            F(co, "orderno", "orderdate", "cashier", "ordertime", "pos", "narration", "remark", "steward", "table", "pax"));
        Assert.Equal(["Lime Soda|2|80.00"], All(co.GetProperty("lstitems"), "itemname", "itemqty", "itemrate"));
        var cc = await Answer("CC#O103#2026-12-09");
        // O103's narration matches the guest in AU's NC order row for the same order.
        Assert.Equal("O103|GM Guest|NC for GM", F(cc, "orderno", "narration", "remark"));
        Assert.Equal(["Dal Makhani|1|220.00"], All(cc.GetProperty("lstitems"), "itemname", "itemqty", "itemrate"));
    }

    [Fact]
    public async Task OM_OrderModificationOldAndNewItems()
    {
        var om = await Answer("OM#O104#2026-12-09");
        Assert.Equal("O104|09/12/2026|cashier2|13:50|Restaurant|cashier1|14:00|Qty changed|T1|4",
            F(om, "orderno", "orderdate", "olduid", "ordertime", "pos", "newuid", "modtime", "reason", "table", "pax"));
        Assert.Equal(["2|Dal Makhani|2.00|0.00", "3|Lime Soda|4.00|0.00"], All(om.GetProperty("lstolditems"), "itemcode", "itemname", "itemqty", "disc"));
        // Old and new lists pair up by item code: Dal Makhani goes from 2 to 3, and Lime Soda
        // stays at 4 but gains disc 100.00.
        Assert.Equal(["2|Dal Makhani|3.00|0.00", "3|Lime Soda|4.00|100.00"], All(om.GetProperty("lstnewitems"), "itemcode", "itemname", "itemqty", "disc"));
    }

    [Fact]
    public async Task BM_BillModificationOldAndNewAmounts()
    {
        var bm = await Answer("BM#B102#2026-12-09");
        // The old and new amounts 798.00 and 693.00 match AU's bill modification row. modtime
        // comes back as one date-and-time string.
        Assert.Equal("B102|09/12/2026|cashier1|14:20|798.00|693.00|manager|09/12/2026 14:30:00|Rate corrected|4",
            F(bm, "billno", "billdate", "olduid", "billtime", "oldamount", "newamount", "newuid", "modtime", "reason", "pax"));
        Assert.Equal(["Dal Makhani|2.00", "Lime Soda|4.00"], All(bm.GetProperty("lstolditems"), "itemname", "itemqty"));
        Assert.Equal(["Dal Makhani|3.00", "Lime Soda|4.00"], All(bm.GetProperty("lstnewitems"), "itemname", "itemqty"));
    }

    [Fact]
    public async Task FO_TodayBlockedOnlyWhenAppDateInsideTheBlock()
    {
        // vacantrooms 4 is totalrooms 6 less occrooms 2.
        Assert.Equal("6|2|4|1|2|1|1|2240.00|3000.00", F(await Answer("FO"), "totalrooms", "occrooms", "vacantrooms",
            "blockedrooms", "expectedarrivals", "totalcheckin", "totalcheckout", "totalbillvalue", "totalcollection"));
    }

    [Fact]
    public async Task OA_AvailableIsTotalLessReservedBlockedOccupiedAndDaysAdvance()
    {
        // Each report row becomes "roomtype status: dt=val ...", with dt appearing here as the day
        // number 9, 10 or 11.
        var rows = (await Answer("OA#2026-12-09#2026-12-11")).EnumerateArray().Select(o =>
            $"{o.GetProperty("roomtype")} {o.GetProperty("status")}: " +
            string.Join(" ", o.GetProperty("dtval").EnumerateArray().Select(d => $"{d.GetProperty("dt")}={d.GetProperty("val")}")));
        // Available is Total less Reserved, Block and Occupied. For Deluxe on the 10th that is 4 −
        // 2 − 1 − 1 = 0; for Suite on the 11th it is 2 − 1 − 0 − 0 = 1.
        Assert.Equal([
            "Deluxe Total Rooms: 9=4 10=4 11=4", "Deluxe Reserved Rooms: 9=0 10=2 11=0", "Deluxe Block Rooms: 9=0 10=1 11=1",
            "Deluxe Occupied Rooms: 9=1 10=1 11=1", "Deluxe Available Rooms: 9=3 10=0 11=2",
            "Suite Total Rooms: 9=2 10=2 11=2", "Suite Reserved Rooms: 9=0 10=0 11=1", "Suite Block Rooms: 9=0 10=0 11=0",
            "Suite Occupied Rooms: 9=0 10=1 11=0", "Suite Available Rooms: 9=2 10=1 11=1"], rows);
    }

    [Fact]
    public async Task FR_ReservationsWithCompanyAndAdvance()
    {
        // R2 and R3 belong to the same guest with no company, so companyname is empty for both;
        // sorting fixes their order.
        Assert.Equal(["R1|Priya Shah|Acme Travels|Deluxe|2|10/12/2026|12/12/2026|4|4500|5000",
                      "R2|Anil Kumar||Suite|1|11/12/2026|13/12/2026|2|8000|0",
                      "R3|Anil Kumar||Deluxe|1|11/12/2026|12/12/2026|1|4500|0"],
            Sorted(All(await Answer("FR#2026-12-01#2026-12-31"), "resno", "guestname", "companyname", "roomtype", "rooms",
                "arrival_date", "departure_date", "pax", "tariff", "advance")));
    }

    [Fact]
    public async Task FT_TransactionsNetOfDiscountWithGst()
    {
        // cgst and sgst are equal halves of each row's tax: 90 each on 1800, and 12.5 each on 500.
        Assert.Equal(["08/12/2026|T-1|1800|90|90|frontdesk|102|Room Tariff|Room rent",
                      "09/12/2026|T-2|500|12.5|12.5|frontdesk|102|Food|Room service"],
            All(await Answer("FT#2026-12-01#2026-12-09"), "dt", "refno", "amount", "cgst", "sgst", "uid", "roomno", "name",
                "remark"));
    }

    [Fact]
    public async Task FB_BillRegisterWithStayCompanyAndPaid()
    {
        // FB4's arrival and departure dates are today's date, so its expected row has to be built
        // when the test runs.
        string today = DateTime.Now.ToString("dd/MM/yyyy");
        // FB4 has no check-in: nothing of FB1's guest or stay is carried over to it
        Assert.Equal(["09/12/2026|FB1|Priya Shah|Acme Travels|27AAACA1234A1Z5|102|07/12/2026|09/12/2026|2|1|270|270|5040|2500",
                      $"09/12/2026|FB4|||||{today}|{today}|0|0|0|0|100|0"],
            Sorted(All(await Answer("FB#2026-12-01#2026-12-09"), "dt", "billno", "guestname", "companyname", "gstin", "roomno",
                "arrival_date", "departure_date", "period", "pax", "cgstamount", "sgstamount", "Total", "Paid"))
                );
    }

    [Fact]
    public async Task RangeWithNoData_GivesZerosAndEmptyLists()
    {
        const string range = "#2026-01-01#2026-01-02";
        // These five codes answer with a bare JSON array, which must be empty for this range.
        foreach (var code in new[] { "BS", "MS", "FR", "FT", "FB" })
            Assert.Empty((await Answer(code + range)).EnumerateArray());
        var ss = await Answer("SS" + range);
        // Only six of lstsale's fields are checked: counts come back as 0 and amounts as 0.00.
        Assert.Equal(["0|0.00|0.00|0|0.00|0.00"], All(ss.GetProperty("lstsale"), "totalbills", "totalsales", "netsale", "totalcovers", "apc", "compsale"));
        Assert.Empty(ss.GetProperty("lsttax").EnumerateArray());
        // Every property of the AU object is a list, and each one must be empty.
        Assert.All((await Answer("AU" + range)).EnumerateObject(), list => Assert.Empty(list.Value.EnumerateArray()));
    }

    [Fact]
    public async Task DateThatDoesNotParse_GetsNoAnswerAndTheServiceAnswersTheNextOnce()
    {
        // Makes sure the service is connected, so a missing answer below comes from the bad date
        // and not from a late start.
        await Answer("RS");
        // A single Ask with eight seconds and no retry; null means no answer came.
        Assert.Null(await Ask("BS#not-a-date#2026-12-09", 8));
        // The next request must get exactly one answer within the two settle seconds, not one for
        // each of the two requests.
        Assert.Equal("2", F(await Answer("RS", 2), "bills"));
    }
}

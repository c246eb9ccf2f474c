/*
 * Plain data classes with public get/set properties and no behaviour: a pair of type and data
 * strings, a set of status counters, occupancy per room type with a nested list of int pairs, and
 * reservation, transaction and bill-register rows. Every counter in fostatus is a string, while
 * money and counts in reservation, fotransaction and fobillregister are double or int, so the two
 * groups need different handling when summed or formatted.
 */
using System.Collections.Generic;
namespace SmartService.Model
{
    /// <summary>
    /// Both members are strings, so any structured payload placed in data has to be text already;
    /// neither has an initializer, so both are null until set.
    /// </summary>
    public class response
    {
        public string type { get; set; }
        public string data { get; set; }
    }
    public class fostatus
    {
        public string totalrooms { get; set; }
        public string occrooms { get; set; }
        public string vacantrooms { get; set; }
        public string blockedrooms { get; set; }
        public string expectedarrivals { get; set; }
        public string totalcheckin { get; set; }
        public string totalcheckout { get; set; }
        public string totalbillvalue { get; set; }
        public string totalcollection { get; set; }
    }
    public class occupancy
    {
        public string roomtype { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Null until assigned, so enumerating it before it is set throws NullReferenceException.
        /// </summary>
        public List<roomstatus> dtval { get; set; }
    }
    public class roomstatus
    {
        public int dt { get; set; }
        public int val { get; set; }
    }
    public class reservation
    {
        public string resno { get; set; }
        public string guestname { get; set; }
        public string companyname { get; set; }
        public string roomtype { get; set; }
        public int rooms { get; set; }
        public string arrival_date { get; set; }
        public string departure_date { get; set; }
        public int pax { get; set; }
        public double tariff { get; set; }
        public double advance { get; set; }
    }
    public class fotransaction
    {
        public string dt { get; set; }
        public string refno { get; set; }
        /// <summary>
        /// Money here and in reservation and fobillregister is double, so sums can carry binary
        /// rounding, e.g. 0.1 + 0.2 gives 0.30000000000000004; rounding before comparing totals
        /// avoids false mismatches.
        /// </summary>
        public double amount { get; set; }
        public double cgst { get; set; }
        public double sgst { get; set; }
        public double igst { get; set; }
        public double cess { get; set; }
        public string uid { get; set; }
        public string roomno { get; set; }
        public string name { get; set; }
        public string remark { get; set; }
    }
    public class fobillregister
    {
        public string dt { get; set; }
        public string billno { get; set; }
        public string guestname { get; set; }
        public string companyname { get; set; }
        public string gstin { get; set; }
        public string roomno { get; set; }
        public string arrival_date { get; set; }
        public string departure_date { get; set; }
        public int period { get; set; }
        public int pax { get; set; }
        public double cgstamount { get; set; }
        public double sgstamount { get; set; }
        public double igstamount { get; set; }
        public double othamount { get; set; }
        /// <summary>
        /// Nothing ties Total or Paid to the tax and other amounts above; the class neither
        /// computes nor checks them.
        /// </summary>
        public double Total { get; set; }
        public double Paid { get; set; }
    }
}

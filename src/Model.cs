/*
 * Data classes for sales figures, table states, bills, orders, their modifications and audit
 * lists, with public properties and no logic. Composite types hold child lists: currentsale holds
 * payment lines, billdetail holds tax and item lines, order and modification types hold orderitem
 * lists, with the old and new lists side by side in the modifications, auditdetail groups seven
 * kinds of audit entry, and salesummary groups sale, tax and collection rows. Most amounts and
 * counts are strings, while most audit entries and menusummary use double, so the strings must be
 * parsed before any arithmetic. No list is initialised, so every list property is null until
 * assigned.
 */
using System.Collections.Generic;
using System.Drawing;
namespace BelvaTia.Model
{
    /// <summary>
    /// All sixteen scalar members are strings, counts included, so adding two of them with + joins
    /// text instead of summing, e.g. "10" + "5" gives "105"; each value must be parsed first.
    /// </summary>
    public class currentsale
    {
        public string billamount { get; set; }
        public string bills { get; set; }
        public string pendingtables { get; set; }
        public string pendingamount { get; set; }
        public string totaldiscount { get; set; }
        public string complimentary { get; set; }
        public string voidbills { get; set; }
        public string voidorders { get; set; }
        public string settled { get; set; }
        public string pending { get; set; }
        public string cover { get; set; }
        public string apc { get; set; }
        public string modbills { get; set; }
        public string newcard { get; set; }
        public string reccard { get; set; }
        public string refcard { get; set; }
        /// <summary>
        /// Null until assigned; each entry pairs a paymode with a string amount, so per-mode totals
        /// need parsing before they can be summed.
        /// </summary>
        public List<paymentdetails> paymentdetail { get; set; }
    }
    public class paymentdetails
    {
        public string paymode { get; set; }
        public string amount { get; set; }
    }
    public class TableStatus
    {
        public string outletname { get; set; }
        public string section { get; set; }
        public string tableno { get; set; }
        /// <summary>
        /// State travels as a System.Drawing.Color, not as a code, and the only use of that
        /// namespace here is this member; since Color is a struct, an unset value is Color.Empty
        /// rather than null.
        /// </summary>
        public Color tablestatus { get; set; }
        public string steward { get; set; }
    }
    /// <summary>
    /// discamt is a double while billamount and every other scalar member are strings, so discount
    /// arithmetic can use discamt directly but the bill amount has to be parsed first.
    /// </summary>
    public class billdetail
    {
        public string billno { get; set; }
        public string time { get; set; }
        public string billamount { get; set; }
        public string cashier { get; set; }
        public string steward { get; set; }
        public string billdate { get; set; }
        public string billremark { get; set; }
        public string cvr { get; set; }
        public double discamt { get; set; }
        public string table { get; set; }
        public string billheader { get; set; }
        public string billfooter { get; set; }
        /// <summary>
        /// Both lists are null until assigned, and taxtrn and itemtrn rows also hold their figures
        /// as strings.
        /// </summary>
        public List<taxtrn> taxlist { get; set; }
        public List<itemtrn> itmlist { get; set; }
    }
    public class taxtrn
    {
        public string taxname { get; set; }
        public string taxable { get; set; }
        public string tax { get; set; }
    }
    public class itemtrn
    {
        public string itemname { get; set; }
        public string itemqty { get; set; }
        public string itemrate { get; set; }
    }
    /// <summary>
    /// Carries the same fields as orderdetailfinal minus orderno, orderdate, ordertime, narration
    /// and remark, so at the order level it has no number or date; only its orderitem entries have
    /// an OrderNo.
    /// </summary>
    public class orderdetail
    {
        public string cashier { get; set; }
        public string pos { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstitems { get; set; }
    }
    public class orderdetailfinal
    {
        public string orderno { get; set; }
        public string orderdate { get; set; }
        public string cashier { get; set; }
        public string ordertime { get; set; }
        public string pos { get; set; }
        public string narration { get; set; }
        public string remark { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstitems { get; set; }
    }
    /// <summary>
    /// Quantity, rate and disc are strings, so a line value such as itemqty 2 at itemrate 150,
    /// giving 300, needs both parsed first; OrderNo is capitalised unlike the other members, which
    /// matters to any case-sensitive name mapping.
    /// </summary>
    public class orderitem
    {
        public string OrderNo { get; set; }
        public string itemcode { get; set; }
        public string itemname { get; set; }
        public string itemqty { get; set; }
        public string itemrate { get; set; }
        public string disc { get; set; }
    }
    /// <summary>
    /// Keeps the items before and after a change in two separate lists, with olduid and newuid
    /// beside them; the class itself does not pair an old line with a new one.
    /// </summary>
    public class ordermodify
    {
        public string orderno { get; set; }
        public string orderdate { get; set; }
        public string olduid { get; set; }
        public string ordertime { get; set; }
        public string pos { get; set; }
        public string newuid { get; set; }
        public string modtime { get; set; }
        public string reason { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public List<orderitem> lstolditems { get; set; }
        public List<orderitem> lstnewitems { get; set; }
    }
    /// <summary>
    /// Same shape as ordermodify with billno, billdate and billtime in place of the order fields,
    /// plus oldamount and newamount as strings; those amounts are not derived from the item lists,
    /// so nothing keeps them in step.
    /// </summary>
    public class billmodify
    {
        public string billno { get; set; }
        public string billdate { get; set; }
        public string olduid { get; set; }
        public string billtime { get; set; }
        public string oldamount { get; set; }
        public string pos { get; set; }
        public string newuid { get; set; }
        public string modtime { get; set; }
        public string reason { get; set; }
        public string steward { get; set; }
        public string table { get; set; }
        public string pax { get; set; }
        public string newamount { get; set; }
        public List<orderitem> lstolditems { get; set; }
        public List<orderitem> lstnewitems { get; set; }
    }
    /// <summary>
    /// All ten members are strings, amounts included, so totals across bills need each value
    /// parsed.
    /// </summary>
    public class billwisesale
    {
        public string dt { get; set; }
        public string billno { get; set; }
        public string billamount { get; set; }
        public string taxable { get; set; }
        public string taxfree { get; set; }
        public string discount { get; set; }
        public string taxes { get; set; }
        public string billtime { get; set; }
        public string uid { get; set; }
        public string remark { get; set; }
    }
    /// <summary>
    /// Seven independent lists, each null until assigned, so a consumer that enumerates them needs
    /// a null check unless the producer fills every one, even with an empty list.
    /// </summary>
    public class auditdetail
    {
        public List<ordermodification> lstordermodification { get; set; }
        public List<ordercancellation> lstordercancellation { get; set; }
        public List<nckot> lstnckot { get; set; }
        public List<billmodification> lstbillmodification { get; set; }
        public List<cancelledbill> lstcancelledbill { get; set; }
        public List<discountedbill> lstdiscountedbill { get; set; }
        public List<reprintedbill> lstreprintedbill { get; set; }
    }
    /// <summary>
    /// Amounts are doubles here, unlike the string amounts on ordermodify; a difference taken as
    /// newamount minus oldamount is negative when the new amount is lower, e.g. 450 − 500 = −50.
    /// </summary>
    public class ordermodification
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public string tbl { get; set; }
        public string userid { get; set; }
        public double newamount { get; set; }
        public double oldamount { get; set; }
        public string reason { get; set; }
    }
    public class ordercancellation
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public string tbl { get; set; }
        public string userid { get; set; }
        public double amount { get; set; }
        public string reason { get; set; }
    }
    /// <summary>
    /// ncgeust is spelt as written, and any mapping by name has to use exactly that spelling.
    /// </summary>
    public class nckot
    {
        public string date { get; set; }
        public string orderno { get; set; }
        public string posname { get; set; }
        public string tbl { get; set; }
        public string userid { get; set; }
        public double amount { get; set; }
        public string ncgeust { get; set; }
    }
    public class billmodification
    {
        public string date { get; set; }
        public string billno { get; set; }
        public string posname { get; set; }
        public string userid { get; set; }
        public double newamount { get; set; }
        public double oldamount { get; set; }
        public string reason { get; set; }
    }
    public class cancelledbill
    {
        public string date { get; set; }
        public string billno { get; set; }
        public string posname { get; set; }
        public string userid { get; set; }
        public double amount { get; set; }
        public string reason { get; set; }
    }
    /// <summary>
    /// amount and discount are separate doubles; the class does not record whether amount is before
    /// or after the discount.
    /// </summary>
    public class discountedbill
    {
        public string date { get; set; }
        public string billno { get; set; }
        public string posname { get; set; }
        public string userid { get; set; }
        public double amount { get; set; }
        public double discount { get; set; }
        public string reason { get; set; }
    }
    /// <summary>
    /// The only audit entry without an amount; date and time are separate strings, so putting
    /// entries in time order means combining and parsing both.
    /// </summary>
    public class reprintedbill
    {
        public string date { get; set; }
        public string time { get; set; }
        public string userid { get; set; }
        public string ipadd { get; set; }
        public string billno { get; set; }
    }
    /// <summary>
    /// Figures here are typed rather than strings; the quantities are double so fractions fit, and
    /// a value taken as itemrate times soldqty works directly, e.g. 120 × 1.5 = 180.
    /// </summary>
    public class menusummary
    {
        public int itemid { get; set; }
        public string itemname { get; set; }
        public string catname { get; set; }
        public string groupname { get; set; }
        public double itemrate { get; set; }
        public double soldqty { get; set; }
        public double ncqty { get; set; }
    }
    /// <summary>
    /// lstsale is a list even though sale holds totals, and nothing here limits it to one entry;
    /// all three lists are null until assigned.
    /// </summary>
    public class salesummary
    {
        public List<sale> lstsale { get; set; }
        public List<Tax> lsttax { get; set; }
        public List<collection> lstcollection { get; set; }
    }
    /// <summary>
    /// All eight members are strings.
    /// </summary>
    public class sale
    {
        public string totalbills { get; set; }
        public string totalsales { get; set; }
        public string netsale { get; set; }
        public string totaldiscount { get; set; }
        public string totaltax { get; set; }
        public string totalcovers { get; set; }
        public string apc { get; set; }
        public string compsale { get; set; }
    }
    /// <summary>
    /// Holds the same three kinds of value as taxtrn, a name, a base amount and a tax, all strings,
    /// but it is a separate type with a different member name for the base amount.
    /// </summary>
    public class Tax
    {
        public string taxname { get; set; }
        public string taxonamt { get; set; }
        public string tax { get; set; }
    }
    public class collection
    {
        public string settname { get; set; }
        public string settamount { get; set; }
    }
}

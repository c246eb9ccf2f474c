-- The POS/FO database that the hotel's application keeps and SmartService only reads (PostgreSQL form of the
-- SQL Server database): the tables and columns that the queries of src/BelvaTia.cs name, and no others.

-- property and front-office settings
create table POS_COMP (Client_ID int, Property_ID int, Comp_Name varchar(100));
create table FO_Config (App_Date date);

-- point of sale: masters
create table POS_POS_MST (ID int primary key, POS_DESC varchar(50));
create table POS_Floor_Mst (ID int primary key, Floor_Desc varchar(50));
create table POS_Table_Mst (POSID int, Floor int, Table_No varchar(10));
create table POS_Group_Mst (ID int primary key, GRP_DESC varchar(50));
create table POS_CAT_MST (ID int primary key, CAT_DESC varchar(50), GRPID int);
create table POS_ITEM_MST (ID int primary key, Item_Desc varchar(100), CATID int, Item_Open boolean not null default false);
create table POS_TAXCODE (ID int primary key, TaxName varchar(50));
create table POS_SETTLEMENT_MST (ID int primary key, SETT_DESC varchar(50));

-- point of sale: the open day (orders, bills, items, taxes, settlements)
create table POS_ORDER_TRN (POSID int, ORDER_NO varchar(20), BILL_NO varchar(20), TBL varchar(10), STS char(1),
    UID varchar(20), STW varchar(50), PAX int);
create table POS_ITEM_TRN (POSID int, ORDER_NO varchar(20), S_No int, ITEMID int, ITEM_QTY numeric(10,2),
    ITEM_RATE numeric(12,2), DT date);
create table POS_BILL_TRN (POSID int, BILL_NO varchar(20), DT date, TIME timestamp, TBL varchar(10), STS char(1),
    UID varchar(20), STW varchar(50), PAX int, SUB_TOTAL numeric(12,2), DISC numeric(12,2), TOTAL numeric(12,2),
    REMARK varchar(200));
create table POS_TAX_TRN (BILL_NO varchar(20), TAXID int, TAXONAMT numeric(12,2), TAXAMT numeric(12,2));
create table POS_REC_TRN (SETTID int, AMOUNT numeric(12,2));
create table POS_CARD_TRN (Head varchar(10), Rec numeric(12,2), Pay numeric(12,2));

-- point of sale: closed days
create table POS_ORDER_TRN_DATA (Property_ID int, POSID int, ORDER_NO varchar(20), DT date, TIME timestamp,
    BILL_NO varchar(20), TBL varchar(10), STS char(1), UID varchar(20), STW varchar(50), PAX int,
    TOTAL numeric(12,2), COMP_GUEST varchar(100), REMARK varchar(200));
create table POS_ITEM_TRN_DATA (POSID int, ORDER_NO varchar(20), DT date, S_No int, ITEMID int, ITEM_QTY numeric(10,2),
    ITEM_RATE numeric(12,2), ITEM_DISC numeric(5,2), STS char(1));
create table POS_BILL_TRN_DATA (Property_ID int, POSID int, BILL_NO varchar(20), DT date, TIME timestamp,
    TBL varchar(10), STS char(1), UID varchar(20), STW varchar(50), PAX int, TAXABLE numeric(12,2),
    NONTAXABLE numeric(12,2), SUB_TOTAL numeric(12,2), DISC numeric(12,2), TAX1 numeric(12,2), TAX2 numeric(12,2),
    TAX3 numeric(12,2), TAX4 numeric(12,2), TOTAL numeric(12,2), REMARK varchar(200));
create table POS_TAX_TRN_DATA (BILL_NO varchar(20), DT date, TAXID int, TAXONAMT numeric(12,2), TAXAMT numeric(12,2));
create table POS_REC_TRN_DATA (DT date, SETTID int, AMOUNT numeric(12,2));
create table POS_Item_Deviation (POSID int, ORDER_NO varchar(20), DT date, ITEMID int, S_No int, Item_Desc varchar(100));
create table POS_Transaction_Log (DT timestamp, TRN varchar(20), UID varchar(20), IPADD varchar(40), Ref_No varchar(20));

-- point of sale: modifications (the old copies; SNO 1 is the first)
create table POS_ORDER_TRN_MOD (Property_ID int, POSID int, ORDER_NO varchar(20), DT date, SNO int, TIME timestamp,
    BILL_NO varchar(20), UID varchar(20), TOTAL numeric(12,2));
create table POS_ITEM_TRN_MOD (ORDER_NO varchar(20), DT date, SN int, ITEMID int, ITEM_QTY numeric(10,2),
    ITEM_RATE numeric(12,2), ITEM_DISC numeric(5,2));
create table POS_BILL_TRN_MOD (Property_ID int, POSID int, BILL_NO varchar(20), DT date, SNO int, TIME timestamp,
    UID varchar(20), AUID varchar(20), DV_TIME timestamp, TOTAL numeric(12,2));

-- front office: masters
create table POS_Guest (ID int primary key, GuestName varchar(100), Flag char(1));
create table FO_Company_Master (ID int primary key, Name varchar(100), GST_No varchar(20));
create table FO_Room_Type_Mst (ID int primary key, Room_Type varchar(50), Status char(1));
create table FO_Room_Mst (RoomNo varchar(10) primary key, Room_Type int, Room_Status char(1));
create table FO_TRANSACTION_HEAD_MST (Code varchar(10) primary key, Name varchar(50));

-- front office: reservations, blocks, check-ins, bills, receipts
create table FO_Reservation (RES_NO varchar(20), DT date, GuestID int, Company int, Arrival_Date date,
    Departure_Date date, Status char(1));
create table FO_Reservation_Detail (RES_NO varchar(20), DT date, Room_Type int, Tot_Rooms int, Adult int,
    Tariff numeric(12,2));
create table FO_Block_Room (Room_No varchar(10), From_Date date, To_Date date);
create table FO_Checkin (Property_ID int, GR_NO varchar(20), Arrival_Date date, CompID int, Bill_No varchar(20),
    Status char(1));
create table FO_Checkin_Detail (Property_ID int, GR_NO varchar(20), SN int, GuestID int, Room_No varchar(10),
    Adult int, Arr_Date date, EXP_Date date, Dep_Date date, Status char(1));
create table FO_BILL_MST (Bill_No varchar(20), DT date, Reg_No varchar(20), CGST numeric(12,2), SGST numeric(12,2),
    IGST numeric(12,2), CESS numeric(12,2), Total numeric(12,2), Status char(1));
create table FO_BILL_TRN (DT date, TRN_REFNO varchar(20), TRN_TYPE varchar(10), Room_No varchar(10), UID varchar(20),
    AMOUNT numeric(12,2), Disc numeric(5,2), CGST numeric(12,2), SGST numeric(12,2), IGST numeric(12,2),
    CESS numeric(12,2), Remark varchar(200), Status char(1));
create table FO_REC_TRN (DT date, RES_No varchar(20), GR_No varchar(20), Amount numeric(12,2), Status char(1));

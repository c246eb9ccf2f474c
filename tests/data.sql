-- The tests' rows: a property, an open POS day (2026-12-10), two closed POS days (2026-12-08, 2026-12-09) and a
-- front office whose App_Date is 2026-12-10. The figures the tests expect are worked out from these rows.
insert into POS_COMP values (12, 3, 'Hotel Sunrise');
insert into FO_Config values ('2026-12-10');

insert into POS_POS_MST values (1, 'Restaurant');
insert into POS_Floor_Mst values (1, 'Ground'), (2, 'Terrace');
insert into POS_Table_Mst values (1, 1, 'T1'), (1, 1, 'T2'), (1, 2, 'T3');
insert into POS_Group_Mst values (1, 'Food'), (2, 'Beverage');
insert into POS_CAT_MST values (1, 'Starters', 1), (2, 'Mains', 1), (3, 'Soft Drinks', 2);
insert into POS_ITEM_MST values (1, 'Paneer Tikka', 1, false), (2, 'Dal Makhani', 2, false), (3, 'Lime Soda', 3, false),
    (9, 'Open Food', 2, true);
insert into POS_TAXCODE values (1, 'CGST'), (2, 'SGST'), (3, 'Service Tax');
insert into POS_SETTLEMENT_MST values (1, 'Cash'), (2, 'Card');

-- open day: T1 billed (B1), T2 with an open order (O2), T3 vacant (its order O4 cancelled, its bill B2 settled)
insert into POS_ORDER_TRN values (1, 'O1', 'B1', 'T1', 'B', 'cashier1', 'Ravi', 2), (1, 'O2', null, 'T2', 'O', 'cashier1', 'Sunil', 4),
    (1, 'O4', null, 'T3', 'C', 'cashier2', 'Sunil', 1), (1, 'O5', null, 'T5', 'Q', 'cashier1', 'Ravi', 1);
insert into POS_ITEM_TRN values (1, 'O1', 1, 1, 2, 250, '2026-12-10'), (1, 'O1', 2, 3, 1, 80, '2026-12-10'),
    (1, 'O1', 3, 1, 1, 250, '2026-12-10'), (1, 'O1', 4, 9, 1, 300, '2026-12-10'),
    (1, 'O2', 1, 2, 2, 220, '2026-12-10'), (1, 'O2', 2, 9, 1, 150, '2026-12-10'),
    (1, 'O4', 1, 3, 2, 80, '2026-12-10'), (1, 'O5', 1, 3, 3, 80, '2026-12-10');
insert into POS_Item_Deviation values (1, 'O1', '2026-12-10', 9, 4, 'Chef Special Thali'), (1, 'O2', '2026-12-10', 9, 2, 'Birthday Cake');
insert into POS_BILL_TRN values
    (1, 'B1', '2026-12-10', '2026-12-10 13:45', 'T1', 'B', 'cashier1', 'Ravi', 2, 1130, 30, 1155, 'Birthday'),
    (1, 'B2', '2026-12-10', '2026-12-10 12:10', 'T3', 'P', 'cashier1', 'Ravi', 3, 600, 0, 630, ''),
    (1, 'B3', '2026-12-10', '2026-12-10 12:30', 'T3', 'C', 'cashier1', 'Ravi', 1, 100, 0, 105, '');
insert into POS_TAX_TRN values ('B1', 1, 1100, 27.50), ('B1', 2, 1100, 27.50), ('B1', 3, 1100, 0);
insert into POS_REC_TRN values (1, 230), (2, 400);
insert into POS_CARD_TRN values ('New', 500, 0), ('New', 100, 0), ('Rec', 200, 0), ('Ref', 0, 150);
insert into POS_BILL_TRN_MOD values (3, 1, 'B1', current_date, 1, now(), 'cashier1', 'manager', now(), 1200);

-- closed days
insert into POS_ORDER_TRN_DATA values
    (3, 1, 'O101', '2026-12-08', '2026-12-08 20:00', 'B101', 'T1', 'B', 'cashier1', 'Ravi', 2, 720, null, ''),
    (3, 1, 'O102', '2026-12-08', '2026-12-08 20:30', null, 'T2', 'C', 'cashier2', 'Sunil', 2, 160, null, 'Guest left'),
    (3, 1, 'O103', '2026-12-09', '2026-12-09 13:00', null, 'T3', 'Q', 'cashier1', 'Ravi', 1, 220, 'GM Guest', 'NC for GM'),
    (3, 1, 'O104', '2026-12-09', '2026-12-09 14:00', 'B102', 'T1', 'B', 'cashier1', 'Ravi', 4, 660, null, 'Qty changed');
insert into POS_ITEM_TRN_DATA values (1, 'O101', '2026-12-08', 1, 1, 2, 250, 0, 'B'), (1, 'O101', '2026-12-08', 2, 9, 1, 220, 0, 'B'),
    (1, 'O102', '2026-12-08', 1, 3, 2, 80, 0, 'C'), (1, 'O103', '2026-12-09', 1, 2, 1, 220, 0, 'Q'),
    (1, 'O104', '2026-12-09', 1, 2, 3, 220, 0, 'B'), (1, 'O104', '2026-12-09', 2, 3, 4, 80, 100, 'B');
insert into POS_Item_Deviation values (1, 'O101', '2026-12-08', 9, 2, 'Kids Meal');
insert into POS_BILL_TRN_DATA values
    (3, 1, 'B101', '2026-12-08', '2026-12-08 20:45', 'T1', 'P', 'cashier1', 'Ravi', 2, 700, 20, 720, 20, 17.50, 17.50, 0, 0, 735, 'Regular'),
    (3, 1, 'B102', '2026-12-09', '2026-12-09 14:30', 'T1', 'P', 'cashier1', 'Ravi', 4, 660, 0, 660, 0, 16.50, 16.50, 0, 0, 693, 'Rate corrected'),
    (3, 1, 'B103', '2026-12-09', '2026-12-09 15:00', 'T2', 'C', 'cashier2', 'Sunil', 2, 300, 0, 300, 0, 7.50, 7.50, 0, 0, 315, 'Wrong table');
insert into POS_TAX_TRN_DATA values ('B101', '2026-12-08', 1, 700, 17.50), ('B101', '2026-12-08', 2, 700, 17.50),
    ('B101', '2026-12-08', 3, 700, 0), ('B102', '2026-12-09', 1, 660, 16.50), ('B102', '2026-12-09', 2, 660, 16.50);
insert into POS_REC_TRN_DATA values ('2026-12-07', 1, 999), ('2026-12-08', 1, 735), ('2026-12-09', 2, 693);
insert into POS_Transaction_Log values ('2026-12-08 16:05', 'REPRINT', 'cashier1', 'TILL-2', 'B101'),
    ('2026-12-09 16:10', 'LOGIN', 'cashier2', 'TILL-2', null);
insert into POS_ORDER_TRN_MOD values (3, 1, 'O104', '2026-12-09', 1, '2026-12-09 13:50', null, 'cashier2', 760),
    (3, 1, 'O104', '2026-12-09', 1, '2026-12-09 14:20', 'B102', 'cashier1', 760);
insert into POS_ITEM_TRN_MOD values ('O104', '2026-12-09', 1, 2, 2, 220, 0), ('O104', '2026-12-09', 1, 3, 4, 80, 0),
    ('O104', '2026-12-09', 2, 1, 9, 250, 0);
insert into POS_BILL_TRN_MOD values (3, 1, 'B102', '2026-12-09', 1, '2026-12-09 14:20', 'cashier1', 'manager', '2026-12-09 14:30', 798);

-- front office
insert into POS_Guest values (1, 'Anil Kumar', 'F'), (2, 'Priya Shah', 'F'), (3, 'Walk-in', 'P');
insert into FO_Company_Master values (1, 'Acme Travels', '27AAACA1234A1Z5');
insert into FO_Room_Type_Mst values (1, 'Deluxe', 'A'), (2, 'Suite', 'A'), (3, 'Old Wing', 'I');
insert into FO_Room_Mst values ('101', 1, 'O'), ('102', 1, 'V'), ('103', 1, 'V'), ('104', 1, 'M'), ('201', 2, 'O'),
    ('202', 2, 'V'), ('301', 3, 'V');
insert into FO_Block_Room values ('103', '2026-12-10', '2026-12-11'), ('202', '2026-12-12', '2026-12-13');
insert into FO_Reservation values ('R1', '2026-12-01', 2, 1, '2026-12-10', '2026-12-12', 'A'),
    ('R2', '2026-12-02', 1, null, '2026-12-11', '2026-12-13', 'A'), ('R3', '2026-12-03', 1, null, '2026-12-11', '2026-12-12', 'C');
insert into FO_Reservation_Detail values ('R1', '2026-12-01', 1, 2, 4, 4500), ('R2', '2026-12-02', 2, 1, 2, 8000),
    ('R3', '2026-12-03', 1, 1, 1, 4500);
insert into FO_Checkin values (3, 'G1', '2026-12-08', null, null, 'I'), (3, 'G2', '2026-12-07', 1, 'FB1', 'O'),
    (3, 'G3', '2026-12-10', null, null, 'I'), (3, 'G4', '2026-12-08', null, 'FB2', 'O');
insert into FO_Checkin_Detail values (3, 'G1', 1, 1, '101', 2, '2026-12-08', '2026-12-12', null, 'I'),
    (3, 'G2', 1, 2, '102', 1, '2026-12-07', '2026-12-09', '2026-12-09', 'O'),
    (3, 'G3', 1, 1, '201', 3, '2026-12-10', '2026-12-11', null, 'I'),
    (3, 'G4', 1, 2, '202', 2, '2026-12-08', '2026-12-10', '2026-12-10', 'O');
insert into FO_BILL_MST values ('FB1', '2026-12-09', 'G2', 270, 270, 0, 0, 5040, 'A'), ('FB2', '2026-12-10', 'G4', 120, 120, 0, 0, 2240, 'A'),
    ('FB3', '2026-12-09', 'G9', 0, 0, 0, 0, 100, 'C'), ('FB4', '2026-12-09', 'G5', 0, 0, 0, 0, 100, 'A');
insert into FO_REC_TRN values ('2026-12-05', 'R1', null, 5000, 'A'), ('2026-12-06', 'R1', null, 1000, 'C'),
    ('2026-12-10', null, 'G1', 3000, 'A'), ('2026-12-09', null, 'G2', 2500, 'A');
insert into FO_TRANSACTION_HEAD_MST values ('RM', 'Room Tariff'), ('FD', 'Food');
insert into FO_BILL_TRN values ('2026-12-08', 'T-1', 'RM', '102', 'frontdesk', 2000, 10, 90, 90, 0, 0, 'Room rent', 'A'),
    ('2026-12-09', 'T-2', 'FD', '102', 'frontdesk', 500, 0, 12.50, 12.50, 0, 0, 'Room service', 'A'),
    ('2026-12-09', 'T-3', 'FD', '102', 'frontdesk', 300, 0, 0, 0, 0, 0, 'Posted twice', 'C');

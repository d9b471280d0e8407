-- Rows for the trend, sales intelligence and profitability reports, about 400 days back so that
-- the windows of the other reports (up to a year) never reach them.
-- Parties 171 and 172 are buyers on sales ledger codes 03..: the limited-range list keeps the
-- one whose sales in the range pass 300000. Product 71 is the only product of GroupId 1, the group
-- the margin reports read; its stock batch gives the purchase rate 150 for the profit.
-- T701 (-400d, 171, 200000) and T703 (-398d, 171, 150000) are two purchases of product 71 by one
-- customer, so T703 is a repeat product purchase. T702 (-399d, 172) has no stored Total: its value
-- is Gross 1120 - CashDiscount 100 = 1020; its product 71 line carries a 10% scheme discount.
INSERT INTO [Parties] ([Id], [PCode], [PName], [Address1], [Address2], [City], [State], [PartyDistrict], [Phone1], [GstNo], [DlNo], [PartyType], [SlCode]) VALUES
    (71, 171, 'Metro Hospital Supplies', '3 Link Road', 'Andheri', 'Mumbai', 'Maharashtra', 2, '9876500171', '27AAAPM7171E1Z7', 'DL-171', 'Buyer', '0301'),
    (72, 172, 'Care Plus Clinic', '8 Lake Road', 'Kothrud', 'Pune', 'Maharashtra', 1, '9876500172', NULL, 'DL-172', 'Buyer', '0302');

INSERT INTO [Products] ([Id], [PNo1], [GroupName], [PName], [Company], [UnitNo], [Minimum], [PCategory], [ProdType], [GroupId]) VALUES
    (71, 71, 'General', 'Insulin Pen 3ml', 2, 3, 0, 'Antidiabetic', 'Injection', 1);

INSERT INTO [Stocks] ([Id], [PNo1], [BatchNo], [MfgDate], [ExpDate], [EntDate], [Quantity], [PurchaseRate], [SaleRate], [NewSaleRate], [Mrp], [NewMrp]) VALUES
    (701, 71, 'INS-71', '2025-06-01 00:00:00', '2027-06-01 00:00:00', datetime('now', 'localtime', 'start of day', '-410 days', '+10 hours'), 10, 150, 200, 0, 250, 0);

INSERT INTO [Sales] ([Id], [InvNo], [InvDate], [PCode], [Gross], [CashDiscount], [ProdWiseTax], [Total], [NoItem], [Type], [BuyerGroup]) VALUES
    (701, 'T701', datetime('now', 'localtime', 'start of day', '-400 days', '+10 hours'), 171, 200000, 0, 0, 200000, 1, 'CREDIT', 'Hospital'),
    (702, 'T702', datetime('now', 'localtime', 'start of day', '-399 days', '+10 hours'), 172, 1120, 100, 0, NULL, 2, 'CASH', 'Clinic'),
    (703, 'T703', datetime('now', 'localtime', 'start of day', '-398 days', '+10 hours'), 171, 150000, 0, 0, 150000, 1, 'CREDIT', 'Hospital');

INSERT INTO [SaleDetails] ([Id], [InvNo], [PNo1], [Quantity], [Rate], [Amount], [Discount], [DiscountPer], [Tax], [NetAmount], [BatchNo], [ProductName], [RecPos]) VALUES
    (701, 'T701', 71, 1000, 200, 200000, 0, 0, 0, 200000, 'INS-71', 'Insulin Pen 3ml', 1),
    (702, 'T702', 71, 5, 200, 1000, 100, 10, 0, 900, 'INS-71', 'Insulin Pen 3ml', 1),
    (703, 'T702', 1, 10, 12, 120, 0, 0, 0, 120, 'PCM-A1', 'Paracetamol 500mg', 2),
    (704, 'T703', 71, 750, 200, 150000, 0, 0, 0, 150000, 'INS-71', 'Insulin Pen 3ml', 1);

-- PB-704 (-420d) is Sun Wholesale's earlier purchase of Vitamin C 500mg, which it buys again on
-- PB-002 (-15d): 405 days between the two, for the product side of the purchase frequency report.
INSERT INTO [Purchases] ([Id], [Sno], [InvNo], [InvDate], [PCode], [Gross], [CashDiscount], [SaleTax], [Total], [NoItem]) VALUES
    (704, '704', 'PB-704', datetime('now', 'localtime', 'start of day', '-420 days', '+10 hours'), 202, 160, 0, 0, 160, 1);

INSERT INTO [PurchaseDetails] ([Id], [Sno], [PNo1], [QtyBilled], [Quantity], [PurchaseRate], [SaleRate], [Mrp], [DiscountAmount], [Tax], [BatchNo], [ExpDate], [Total], [NetAmount], [ProductName]) VALUES
    (704, '704', 4, 20, 20, 8, 10, 12, 0, 0, 'VTC-D0', '2026-10-01 00:00:00', 160, 160, 'Vitamin C 500mg');

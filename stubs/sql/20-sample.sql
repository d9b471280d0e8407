-- A small sample tenant. Dates are relative to the day the database is made, at 10:00 local
-- time, so the default report windows (the last 30, 90 or 180 days) always hold rows.
INSERT INTO [Companies] ([Id], [Code], [Name], [Address1], [Address2], [Mobile], [GstNo]) VALUES
    (1, 'SPD', 'Sunrise Pharma Distributors', '12 Market Road', 'Pune', '9800000001', '27AAACS1234A1Z5'),
    (2, 'CIP', 'Cipla Ltd', NULL, NULL, NULL, NULL),
    (3, 'SUN', 'Sun Pharma', NULL, NULL, NULL, NULL),
    (4, 'HIM', 'Himalaya', NULL, NULL, NULL, NULL);

INSERT INTO [Operators] ([Id], [Sno], [UserName], [Password], [GroupNo], [Active], [IsEnc], [AllowAppLogin]) VALUES
    (1, 1, 'admin', 'admin123', 1, 1, 0, 1),
    (2, 2, 'clerk', 'clerk123', 2, 1, 0, 1),
    (3, 3, 'oldadmin', 'old123', 1, 0, 0, 1);

INSERT INTO [Districts] ([Id], [DistrictNo], [DistrictName]) VALUES
    (1, 1, 'Pune'),
    (2, 2, 'Mumbai'),
    (3, 3, 'Nashik');

INSERT INTO [Units] ([Id], [UnitNo], [UnitName]) VALUES
    (1, 1, 'STRIP'),
    (2, 2, 'BOTTLE'),
    (3, 3, 'BOX');

-- Customers 101-104, suppliers 201-202.
INSERT INTO [Parties] ([Id], [PCode], [PName], [Address1], [Address2], [City], [State], [PartyDistrict], [Phone1], [GstNo], [DlNo]) VALUES
    (1, 101, 'Apex Medical Stores', '4 Station Road', 'Shivaji Nagar', 'Pune', 'Maharashtra', 1, '9876500001', '27AAAPA1111A1Z1', 'DL-101'),
    (2, 102, 'City Care Chemist', '9 Hill Road', 'Bandra', 'Mumbai', 'Maharashtra', 2, '9876500002', '27AAAPC2222B1Z2', 'DL-102'),
    (3, 103, 'Green Cross Pharmacy', '1 College Road', NULL, 'Nashik', 'Maharashtra', 3, '9876500003', NULL, 'DL-103'),
    (4, 104, 'Lifeline Medicos', '22 FC Road', NULL, 'Pune', 'Maharashtra', 1, '9876500004', NULL, 'DL-104'),
    (5, 201, 'Cipla Distributors', '5 Dock Road', NULL, 'Mumbai', 'Maharashtra', 2, '9822000201', '27AAACC3333C1Z3', 'DL-201'),
    (6, 202, 'Sun Wholesale', '7 Camp Road', NULL, 'Pune', 'Maharashtra', 1, '9822000202', '27AAACS4444D1Z4', 'DL-202');

-- Stock per product: 1 = 120 (minimum 50), 2 = 30 (minimum 40, low), 3 = 0 (minimum 20, out),
-- 4 = 35 (minimum 30), 5 = no stock rows (minimum 10, out), 6 = 5 (minimum 0, never low).
INSERT INTO [Products] ([Id], [PNo1], [GroupName], [PName], [Company], [UnitNo], [Minimum], [PCategory], [ProdType]) VALUES
    (1, 1, 'General', 'Paracetamol 500mg', 2, 1, 50, 'Analgesic', 'Tablet'),
    (2, 2, 'General', 'Amoxicillin 250mg', 2, 1, 40, 'Antibiotic', 'Capsule'),
    (3, 3, 'General', 'Cough Syrup 100ml', 3, 2, 20, 'Respiratory', 'Syrup'),
    (4, 4, 'General', 'Vitamin C 500mg', 4, 1, 30, 'Supplement', 'Tablet'),
    (5, 5, 'Schedule H', 'Azithromycin 500mg', 3, 3, 10, 'Antibiotic', 'Tablet'),
    (6, 6, 'General', 'Antacid Gel 200ml', 4, 2, 0, 'Digestive', 'Syrup');

INSERT INTO [Stocks] ([PNo1], [BatchNo], [MfgDate], [ExpDate], [EntDate], [Quantity], [PurchaseRate], [SaleRate], [NewSaleRate], [Mrp], [NewMrp]) VALUES
    (1, 'PCM-A1', '2026-01-01 00:00:00', '2028-01-01 00:00:00', datetime('now', 'localtime', 'start of day', '-90 days', '+10 hours'), 100, 10, 12, 0, 15, 0),
    (1, 'PCM-A2', '2026-03-01 00:00:00', '2028-03-01 00:00:00', datetime('now', 'localtime', 'start of day', '-3 days', '+10 hours'), 20, 10.5, 12.5, 13, 15, 16),
    (2, 'AMX-B1', '2026-02-01 00:00:00', '2027-08-01 00:00:00', datetime('now', 'localtime', 'start of day', '-40 days', '+10 hours'), 30, 25, 30, 0, 36, 0),
    (3, 'CSY-C1', '2026-02-01 00:00:00', '2027-06-01 00:00:00', datetime('now', 'localtime', 'start of day', '-15 days', '+10 hours'), 0, 40, 50, 0, 60, 0),
    (4, 'VTC-D1', '2026-04-01 00:00:00', '2027-10-01 00:00:00', datetime('now', 'localtime', 'start of day', '-15 days', '+10 hours'), 25, 8, 10, 0, 12, 0),
    (4, 'VTC-D2', '2026-05-01 00:00:00', '2027-11-01 00:00:00', datetime('now', 'localtime', 'start of day', '-15 days', '+10 hours'), 10, 8, 10, 0, 12, 0),
    (6, 'ANT-E1', '2026-05-01 00:00:00', '2027-12-01 00:00:00', datetime('now', 'localtime', 'start of day', '-60 days', '+10 hours'), 5, 30, 40, 0, 45, 0);

-- Sales. S008 has no stored Total: its value is Gross - CashDiscount + ProdWiseTax = 105.
INSERT INTO [Sales] ([Id], [InvNo], [InvDate], [PCode], [Gross], [CashDiscount], [ProdWiseTax], [Total], [NoItem], [Type]) VALUES
    (1, 'S001', datetime('now', 'localtime', 'start of day', '+10 hours'), 101, 220, 0, 0, 220, 2, 'CASH'),
    (2, 'S002', datetime('now', 'localtime', 'start of day', '-2 days', '+10 hours'), 102, 210, 0, 0, 210, 2, 'CREDIT'),
    (3, 'S003', datetime('now', 'localtime', 'start of day', '-5 days', '+10 hours'), 101, 80, 0, 0, 80, 1, 'CASH'),
    (4, 'S004', datetime('now', 'localtime', 'start of day', '-10 days', '+10 hours'), 103, 400, 0, 0, 400, 3, 'CREDIT'),
    (5, 'S005', datetime('now', 'localtime', 'start of day', '-20 days', '+10 hours'), 102, 200, 0, 0, 200, 1, 'CREDIT'),
    (6, 'S006', datetime('now', 'localtime', 'start of day', '-45 days', '+10 hours'), 104, 120, 0, 0, 120, 1, 'CASH'),
    (7, 'S007', datetime('now', 'localtime', 'start of day', '-100 days', '+10 hours'), 104, 40, 0, 0, 40, 1, 'CASH'),
    (8, 'S008', datetime('now', 'localtime', 'start of day', '-1 days', '+10 hours'), 103, 120, 20, 5, NULL, 1, 'CASH');

-- S004 went out with a driver.
UPDATE [Sales] SET [DriverName] = 'Ravi Patil', [DriverMobile] = '9822000111' WHERE [InvNo] = 'S004';

INSERT INTO [SaleDetails] ([Id], [InvNo], [PNo1], [Quantity], [Rate], [Amount], [Discount], [Tax], [NetAmount], [BatchNo], [ProductName], [RecPos]) VALUES
    (1, 'S001', 1, 10, 12, 120, 0, 0, 120, 'PCM-A1', 'Paracetamol 500mg', 1),
    (2, 'S001', 3, 2, 50, 100, 0, 0, 100, 'CSY-C1', 'Cough Syrup 100ml', 2),
    (3, 'S002', 2, 5, 30, 150, 0, 0, 150, 'AMX-B1', 'Amoxicillin 250mg', 1),
    (4, 'S002', 1, 5, 12, 60, 0, 0, 60, 'PCM-A1', 'Paracetamol 500mg', 2),
    (5, 'S003', 4, 10, 8, 80, 0, 0, 80, 'VTC-D1', 'Vitamin C 500mg', 1),
    (6, 'S004', 1, 20, 12, 240, 0, 0, 240, 'PCM-A1', 'Paracetamol 500mg', 1),
    (7, 'S004', 2, 2, 30, 60, 0, 0, 60, 'AMX-B1', 'Amoxicillin 250mg', 2),
    (8, 'S004', 5, 1, 100, 100, 0, 0, 100, NULL, 'Azithromycin 500mg', 3),
    (9, 'S005', 3, 4, 50, 200, 0, 0, 200, 'CSY-C1', 'Cough Syrup 100ml', 1),
    (10, 'S006', 1, 10, 12, 120, 0, 0, 120, 'PCM-A1', 'Paracetamol 500mg', 1),
    (11, 'S007', 4, 5, 8, 40, 0, 0, 40, 'VTC-D1', 'Vitamin C 500mg', 1),
    (12, 'S008', 6, 3, 40, 120, 20, 5, 105, 'ANT-E1', 'Antacid Gel 200ml', 1);

-- Purchases from the suppliers; lines join their header by Sno.
INSERT INTO [Purchases] ([Id], [Sno], [InvNo], [InvDate], [PCode], [Gross], [CashDiscount], [SaleTax], [Total], [NoItem]) VALUES
    (1, '1', 'PB-001', datetime('now', 'localtime', 'start of day', '-3 days', '+10 hours'), 201, 1050, 50, 0, 1000, 1),
    (2, '2', 'PB-002', datetime('now', 'localtime', 'start of day', '-15 days', '+10 hours'), 202, 600, 0, 0, 600, 2),
    (3, '3', 'PB-003', datetime('now', 'localtime', 'start of day', '-40 days', '+10 hours'), 201, 300, 0, 0, 300, 1);

INSERT INTO [PurchaseDetails] ([Id], [Sno], [PNo1], [QtyBilled], [Quantity], [PurchaseRate], [SaleRate], [Mrp], [DiscountAmount], [Tax], [BatchNo], [ExpDate], [Total], [NetAmount], [ProductName]) VALUES
    (1, '1', 1, 100, 100, 10.5, 12.5, 15, 50, 0, 'PCM-A2', '2028-03-01 00:00:00', 1050, 1000, 'Paracetamol 500mg'),
    (2, '2', 3, 10, 10, 40, 50, 60, 0, 0, 'CSY-C1', '2027-06-01 00:00:00', 400, 400, 'Cough Syrup 100ml'),
    (3, '2', 4, 25, 25, 8, 10, 12, 0, 0, 'VTC-D1', '2027-10-01 00:00:00', 200, 200, 'Vitamin C 500mg'),
    (4, '3', 2, 10, 10, 30, 36, 36, 0, 0, 'AMX-B1', '2027-08-01 00:00:00', 300, 300, 'Amoxicillin 250mg');

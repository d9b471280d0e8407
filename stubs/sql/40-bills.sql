-- The billing tables that the hand-written report SQL reads (customer product interaction,
-- adoption, coverage and bought-together reports).
CREATE TABLE [CompanyMaster] ([CompanyId] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE [EnquiryMaster] ([EnquiryId] INTEGER PRIMARY KEY, [Source] TEXT);
CREATE TABLE [CustomerMaster] ([PassNo] TEXT PRIMARY KEY, [CompanyId] INTEGER, [EnquiryId] INTEGER);
CREATE TABLE [CategoryMaster] ([CategoryId] INTEGER PRIMARY KEY, [CategoryName] TEXT);
CREATE TABLE [HeadOfRevenueMaster] ([HrdId] INTEGER PRIMARY KEY, [HrdName] TEXT, [ParentCategoryId] INTEGER);
CREATE TABLE [ProductMaster] ([ProductId] INTEGER PRIMARY KEY, [Description] TEXT, [Category1] INTEGER, [Category2] INTEGER);
CREATE TABLE [BillMaster] ([BillId] INTEGER PRIMARY KEY, [BillNumber] TEXT, [BillDate] TEXT, [PassNo] TEXT, [CustomerPassType] TEXT, [BillType] TEXT);
CREATE TABLE [BillDetails] ([BillDetailId] INTEGER PRIMARY KEY, [BillId] INTEGER, [ProductId] INTEGER, [Quantity] REAL, [Price] REAL);

INSERT INTO [CompanyMaster] VALUES (1, 'Apex Medical Stores'), (2, 'City Care Chemist'), (3, 'Green Cross Pharmacy');
INSERT INTO [EnquiryMaster] VALUES (1, 'Walk-in'), (2, 'Online');
INSERT INTO [CustomerMaster] VALUES ('P1', 1, 1), ('P2', 2, 2), ('P3', 3, 2);
INSERT INTO [CategoryMaster] VALUES (1, 'Medicines'), (2, 'Devices');
-- Head of revenue ids equal no product id, so a join that mixes the two keys finds nothing.
INSERT INTO [HeadOfRevenueMaster] VALUES (11, 'Tablets', 3), (12, 'Syrups', 3), (13, 'Service', 4);
INSERT INTO [ProductMaster] VALUES
    (1, 'Paracetamol 500mg', 1, 11),
    (2, 'Cough Syrup 100ml', 1, 12),
    (3, 'Vitamin C 500mg', 1, 11),
    (4, 'AMC', 1, 13),
    (5, 'BP Monitor', 2, 11);

-- B-003 is a bill of type A and B-004 has pass type N: the report SQL leaves both out.
INSERT INTO [BillMaster] VALUES
    (1, 'B-001', datetime('now', 'localtime', 'start of day', '-1 days', '+10 hours'), 'P1', 'Y', 'S'),
    (2, 'B-002', datetime('now', 'localtime', 'start of day', '-3 days', '+10 hours'), 'P2', 'A', 'S'),
    (3, 'B-003', datetime('now', 'localtime', 'start of day', '-4 days', '+10 hours'), 'P1', 'Y', 'A'),
    (4, 'B-004', datetime('now', 'localtime', 'start of day', '-8 days', '+10 hours'), 'P2', 'N', 'S'),
    (5, 'B-005', datetime('now', 'localtime', 'start of day', '-12 days', '+10 hours'), 'P3', 'Y', 'S');

INSERT INTO [BillDetails] VALUES
    (1, 1, 1, 2, 24),
    (2, 1, 2, 1, 50),
    (3, 2, 3, 3, 24),
    (4, 2, 2, 2, 100),
    (5, 3, 1, 1, 12),
    (6, 4, 1, 1, 12),
    (7, 5, 1, 5, 60),
    (8, 5, 4, 1, 500);

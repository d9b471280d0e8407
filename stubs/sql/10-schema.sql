-- Schema of the tables that PmsDbContext maps (one table a set, one column a property).
CREATE TABLE [Sales] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [InvNo] TEXT,
    [InvDate] TEXT,
    [PCode] INTEGER,
    [Gross] REAL,
    [CashDiscount] REAL,
    [CashDiscountPer] REAL,
    [ProdWiseTax] REAL,
    [TotalTax] REAL,
    [Total] REAL,
    [NoItem] INTEGER,
    [Type] TEXT,
    [SalesPersonNo] INTEGER,
    [SaleReturn] REAL,
    [BuyerGroup] TEXT,
    [PartyAdd1] TEXT,
    [TCode] TEXT,
    [VehicleType] TEXT,
    [VehicleNo] TEXT,
    [DriverName] TEXT,
    [DriverMobile] TEXT,
    [CrDays] INTEGER,
    [DueDate] TEXT,
    [Naration] TEXT,
    [ProdWiseSistax] REAL,
    [ProdWiseCistax] REAL
);
CREATE TABLE [SaleDetails] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [InvNo] TEXT,
    [PNo1] INTEGER,
    [Quantity] REAL,
    [Amount] REAL,
    [Tax] REAL,
    [Discount] REAL,
    [DiscountPer] REAL,
    [TaxPer] TEXT,
    [Rate] REAL,
    [BatchNo] TEXT,
    [ProductName] TEXT,
    [RecPos] INTEGER NOT NULL,
    [NetAmount] REAL,
    [FreeQty] REAL,
    [IsDeleted] INTEGER,
    [IsSynced] INTEGER
);
CREATE TABLE [Purchases] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Sno] TEXT,
    [InvNo] TEXT,
    [InvDate] TEXT,
    [PCode] INTEGER,
    [Gross] REAL,
    [CashDiscount] REAL,
    [SaleTax] REAL,
    [Total] REAL,
    [NoItem] INTEGER,
    [SalesPersonNo] INTEGER
);
CREATE TABLE [PurchaseDetails] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Sno] TEXT,
    [PNo1] INTEGER,
    [QtyBilled] REAL,
    [Quantity] REAL,
    [DiscountAmount] REAL,
    [Tax] REAL,
    [PurchaseRate] REAL,
    [SaleRate] REAL,
    [NewSaleRate] REAL,
    [Mrp] REAL,
    [NewMrp] REAL,
    [BatchNo] TEXT,
    [MfgDate] TEXT,
    [ExpDate] TEXT,
    [Total] REAL,
    [NetAmount] REAL,
    [ProductName] TEXT
);
CREATE TABLE [Products] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [PNo1] INTEGER,
    [GroupName] TEXT,
    [PName] TEXT,
    [Company] INTEGER,
    [UnitNo] INTEGER,
    [Minimum] REAL,
    [PCategory] TEXT,
    [ProdType] TEXT,
    [GroupId] INTEGER
);
CREATE TABLE [Stocks] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [PNo1] INTEGER,
    [BatchNo] TEXT,
    [MfgDate] TEXT,
    [ExpDate] TEXT,
    [EntDate] TEXT,
    [Quantity] REAL,
    [PurchaseRate] REAL,
    [SaleRate] REAL,
    [NewSaleRate] REAL,
    [Mrp] REAL,
    [NewMrp] REAL
);
CREATE TABLE [Parties] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [PCode] INTEGER,
    [PName] TEXT,
    [Address1] TEXT,
    [Address2] TEXT,
    [City] TEXT,
    [State] TEXT,
    [PartyDistrict] INTEGER,
    [Phone1] TEXT,
    [GstNo] TEXT,
    [DlNo] TEXT,
    [PartyType] TEXT,
    [SlCode] TEXT,
    [CreditLimit] REAL,
    [OpeningBalance] REAL
);
CREATE TABLE [Companies] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Code] TEXT,
    [Name] TEXT,
    [Address1] TEXT,
    [Address2] TEXT,
    [Mobile] TEXT,
    [GstNo] TEXT,
    [Signature] TEXT
);
CREATE TABLE [Operators] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Sno] INTEGER NOT NULL,
    [UserName] TEXT NOT NULL,
    [Password] TEXT,
    [GroupNo] INTEGER,
    [Active] INTEGER NOT NULL,
    [IsEnc] INTEGER,
    [AllowAppLogin] INTEGER,
    [LastLoginDate] TEXT,
    [LoginDate] TEXT,
    [LogoutDate] TEXT,
    [Logged] INTEGER,
    [Node] TEXT
);
CREATE TABLE [Districts] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DistrictNo] INTEGER NOT NULL,
    [DistrictName] TEXT NOT NULL
);
CREATE TABLE [Units] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UnitNo] INTEGER,
    [UnitName] TEXT
);
CREATE TABLE [WebOrders] (
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [OrderNo] TEXT,
    [CustId] INTEGER,
    [OrderDate] TEXT,
    [Status] TEXT,
    [Amount] REAL
);

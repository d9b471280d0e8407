-- The online ordering platform's accounts, read by raw SQL as dbo.customerlogin.
CREATE TABLE [customerlogin] (
    [custid] INTEGER PRIMARY KEY,
    [mobile] TEXT,
    [custname] TEXT,
    [creationdate] TEXT
);

INSERT INTO [customerlogin] ([custid], [mobile], [custname], [creationdate]) VALUES
    (1, '9876500001', 'Apex Medical Stores', strftime('%d/%m/%Y', 'now', 'localtime', '-60 days')),
    (2, '+91 98765 00002', 'City Care', strftime('%d/%m/%Y', 'now', 'localtime', '-30 days')),
    (3, '9999900000', 'New Online Buyer', strftime('%d/%m/%Y', 'now', 'localtime', '-5 days'));

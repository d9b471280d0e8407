-- Orders from the online ordering platform, placed by the customerlogin accounts (CustId =
-- custid). In the last 7 days: pending W001 450 + W005 120, delivered W002 300 + W003 250,
-- cancelled W004 180; older: W006 delivered 500 (-12d), W007 pending 90 (-20d), W008 delivered
-- 200 (-40d).
INSERT INTO [WebOrders] ([Id], [OrderNo], [CustId], [OrderDate], [Status], [Amount]) VALUES
    (1, 'W001', 1, datetime('now', 'localtime', 'start of day', '+10 hours'), 'pending', 450),
    (2, 'W002', 2, datetime('now', 'localtime', 'start of day', '-1 days', '+10 hours'), 'delivered', 300),
    (3, 'W003', 1, datetime('now', 'localtime', 'start of day', '-2 days', '+10 hours'), 'delivered', 250),
    (4, 'W004', 3, datetime('now', 'localtime', 'start of day', '-3 days', '+10 hours'), 'cancelled', 180),
    (5, 'W005', 2, datetime('now', 'localtime', 'start of day', '-6 days', '+10 hours'), 'pending', 120),
    (6, 'W006', 3, datetime('now', 'localtime', 'start of day', '-12 days', '+10 hours'), 'delivered', 500),
    (7, 'W007', 1, datetime('now', 'localtime', 'start of day', '-20 days', '+10 hours'), 'pending', 90),
    (8, 'W008', 2, datetime('now', 'localtime', 'start of day', '-40 days', '+10 hours'), 'delivered', 200);

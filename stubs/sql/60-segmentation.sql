-- Credit limits and opening balances for the outstanding-over-limit report. Outstanding is the
-- opening balance plus the party's CREDIT invoices: 101 = 150 + 0 = 150 over a limit of 100 (by
-- 50); 102 = 50 + S002 210 + S005 200 = 460 over 300 (by 160); 103 = 0 + S004 400 = 400 within
-- 500; 104 has an opening balance of 80 but no limit, so it is never over one.
UPDATE [Parties] SET [CreditLimit] = 100, [OpeningBalance] = 150 WHERE [PCode] = 101;
UPDATE [Parties] SET [CreditLimit] = 300, [OpeningBalance] = 50 WHERE [PCode] = 102;
UPDATE [Parties] SET [CreditLimit] = 500, [OpeningBalance] = 0 WHERE [PCode] = 103;
UPDATE [Parties] SET [OpeningBalance] = 80 WHERE [PCode] = 104;

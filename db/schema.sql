-- Schema of the program's database: the tables, stored procedures and rows that its jobs need, written
-- for SQL Server. The SQL Server stand-in (stubs/SqlServer) runs this file at start; batches are split on GO.

-- ==== 001 web services: users, rights, files, EBS exports ====

-- ==== 002 EAI: voucher procedures of BizPZ ====

-- ==== 004 API framework and 003 console: UAP metadata, vouchers and the card tables ====

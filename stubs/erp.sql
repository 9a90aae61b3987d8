-- Stand-in for the company's local ERP database on MariaDB, for running and testing VeldeTec here:
-- the tables, columns and procedure that the service's SQL and the SQL of config.ini use, with a few rows.
-- Load it as root: mysql < stubs/erp.sql (it drops and makes the database erp anew).
DROP DATABASE IF EXISTS erp;
CREATE DATABASE erp CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'veldetec'@'localhost' IDENTIFIED BY 'veldetec';
GRANT ALL ON erp.* TO 'veldetec'@'localhost';
USE erp;

-- the company (jieyoucode is added by the service when missing)
CREATE TABLE da_dwxx (dwmc varchar(100), lxdh varchar(30), khyh varchar(100), yhzh varchar(50), dwdz varchar(200));
INSERT INTO da_dwxx VALUES ('Velde Service Co.', '0571-5550100', 'City Bank', '6222000011112222', '1 Harbour Road');

-- staff, their posts and departments (jieyoucode and jieyoustatus are added by the service when missing)
CREATE TABLE rsgl_zwbm (code varchar(10), name varchar(50));
INSERT INTO rsgl_zwbm VALUES ('01', 'engineer'), ('02', 'clerk');
CREATE TABLE rsgl_bmbm (code varchar(10), name varchar(50));
INSERT INTO rsgl_bmbm VALUES ('01', 'service'), ('02', 'office');
CREATE TABLE rsgl_jbda (ygbh varchar(20), ygmc varchar(50), lxfs varchar(30), ygzz varchar(200), ygxb varchar(4), gzzw varchar(10), gzbm varchar(10), gzzt varchar(1), gzzc varchar(10));
INSERT INTO rsgl_jbda VALUES ('E01', 'Li Wei', '13800000001', '2 Hill Street', 'M', '01', '01', '0', '中级'),
                             ('E02', 'Wang Fang', '13800000002', '3 Lake Street', 'F', '02', '02', '0', '初级');

-- orders: record_table groups them, wgrq is set once an order is completed
CREATE TABLE fwlx (code varchar(10), name varchar(50));
INSERT INTO fwlx VALUES ('1', 'repair'), ('2', 'installation');
CREATE TABLE da_wxjl (pgdh varchar(20) PRIMARY KEY, khmc varchar(100), lxdh varchar(30), wxnr varchar(200), fwlx varchar(10), record_table varchar(20),
                      wgrq datetime, jieyoustatus varchar(1), jieyouend varchar(1), jieyouerr varchar(1));
INSERT INTO da_wxjl VALUES ('P001', 'Zhao Min', '13900000001', 'washer leaks', '1', 'wxjl', '2026-12-01 10:00:00', NULL, NULL, NULL),
                           ('P002', 'Qian Lei', '13900000002', 'fit a "smart" heater', '2', 'azjl', NULL, NULL, NULL, NULL),
                           ('P003', 'Sun Hui', '13900000003', 'fridge noise\r\n\tat night', '1', 'wxjl', NULL, NULL, NULL, NULL);

-- engineers' commissions on orders
CREATE TABLE da_wxjl_wxry (pgdh varchar(20), xh int, wxry varchar(20), tcje decimal(10,2), jieyoustatus varchar(1));
INSERT INTO da_wxjl_wxry VALUES ('P001', 1, 'E01', 35.50, NULL);

-- customers' feedback on orders and the company's replies
CREATE TABLE da_wxjl_ylwt (pgdh varchar(20), xh int, ylwt varchar(200), wtlx varchar(20), czry varchar(20), ylrq datetime, feedbackstatus varchar(1),
                           appid varchar(30), clqk varchar(200), clry varchar(20), clrq datetime, replystatus varchar(1));
INSERT INTO da_wxjl_ylwt VALUES ('P001', 1, 'engineer came late', 'complaint', 'E02', '2026-12-02 09:00:00', NULL, NULL, NULL, NULL, NULL, NULL),
                                ('P003', 1, 'noise is back', 'complaint', 'E02', '2026-12-03 09:00:00', '1', 'F9', 'engineer sent again', 'E01', '2026-12-04 09:00:00', NULL);

-- marks completed orders that the platform did not take (end), clears the mark of those it took (success),
-- and clears all marks before each upload so that they are tried again (end_reset)
DELIMITER //
CREATE PROCEDURE proc_exec_jieyou_upload_err(IN pgdh varchar(4000), IN type varchar(20), IN record_table varchar(20))
BEGIN
  IF type = 'end_reset' THEN
    UPDATE da_wxjl a SET a.jieyouerr = NULL WHERE a.jieyouerr = '1' AND (record_table = '' OR a.record_table = record_table);
  ELSEIF type = 'success' THEN
    UPDATE da_wxjl a SET a.jieyouerr = NULL WHERE find_in_set(a.pgdh, pgdh);
  ELSEIF type = 'end' THEN
    UPDATE da_wxjl a SET a.jieyouerr = '1' WHERE find_in_set(a.pgdh, pgdh);
  END IF;
END //
DELIMITER ;

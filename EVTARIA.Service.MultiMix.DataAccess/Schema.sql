-- 本地数据库结构，服务启动时数据库文件不存在则按此创建
CREATE TABLE Definition (Ukey TEXT, ServerPort TEXT, Status INTEGER);
INSERT INTO Definition (Ukey, ServerPort, Status) VALUES ('123456', '8090', 1);
CREATE TABLE Encrypt (Code TEXT, Key TEXT);
INSERT INTO Encrypt (Code, Key) VALUES ('EVTARIA1', '0123456789ABCDEF0123456789ABCDEF');
CREATE TABLE EntPartner (PartnerJson TEXT);
CREATE TABLE DrugInfo (productCode TEXT, physicName TEXT, productName TEXT, drugType TEXT, drugTypeName TEXT, refEntId TEXT, entName TEXT, updateDate TEXT, approveNo TEXT, prodSeqNo TEXT, subTypeNo TEXT, drugEntBaseInfoId TEXT, prepnSpec TEXT, prepnDesc TEXT, prepnUnit TEXT, packageSpec TEXT, packUnit TEXT);
CREATE TABLE DrugRelationCode (prodSeqNo TEXT, pkgRatio TEXT, resCode TEXT, codeLevel TEXT, codePrefix TEXT);
CREATE TABLE SynDrugTime (KeyWord TEXT, CurrentTime TEXT, TotalNum TEXT, LastChangeTime TEXT);
INSERT INTO SynDrugTime (KeyWord, CurrentTime, TotalNum, LastChangeTime) VALUES ('BaseDataSyn', '1', '0', '');
INSERT INTO SynDrugTime (KeyWord, CurrentTime, TotalNum, LastChangeTime) VALUES ('DifferentDataSyn', '1', '0', '2020-01-01 00:00:00');
CREATE TABLE UploadBill (BillCode TEXT, InParam TEXT, CurrentRequstTime INTEGER, UploadDate TEXT, UploadFileName TEXT, UploadInParam TEXT, Response TEXT, UploadState TEXT, ProcessState TEXT, QueryProcessStateInParam TEXT, QueryProcessStateResponse TEXT, ProcessDate TEXT);

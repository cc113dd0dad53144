-- 示例数据：一个配方（两台秤、多段），A 线一个工单，料仓库存，物料条码
-- 只在没有工单时写入
if (select count(*) from t_MFG_WorkOrder) < 1
begin
insert into t_MFG_Material (MaterialNo, MaterialName, MaterialType) values ('M001', N'炭黑N330', '11')
insert into t_MFG_Material (MaterialNo, MaterialName, MaterialType) values ('M002', N'白炭黑', '11')
insert into t_MFG_Material (MaterialNo, MaterialName, MaterialType) values ('M003', N'氧化锌', '14')
insert into t_MFG_Material (MaterialNo, MaterialName, MaterialType) values ('M004', N'硬脂酸', '14')
insert into t_MFG_Formula (GUID, FormulaCode, FormulaName) values ('F-0001', 'F001', N'示例配方')
insert into t_MFG_FormulaDetail (FormulaGUID, ScaleNo, Section, Interval, Sequence, MaterialNo, SetValue, Speed, [Drop], StopValue, OverproofUp, OverproofDown, Inch, ChannelNo, ConduitNo, AreaNo, BarrelNo, BucketNo, BucketGroupNo)
    values ('F-0001', 1, 1, 0, 1, 'M001', 50, 5, 1, 0.5, 0.5, 0.5, 0.2, 1, 'NO.1', 'A1', '1', 'B101', 'G1')
insert into t_MFG_FormulaDetail (FormulaGUID, ScaleNo, Section, Interval, Sequence, MaterialNo, SetValue, Speed, [Drop], StopValue, OverproofUp, OverproofDown, Inch, ChannelNo, ConduitNo, AreaNo, BarrelNo, BucketNo, BucketGroupNo)
    values ('F-0001', 1, 2, 0, 1, 'M002', 30, 3, 1, 0.5, 0.5, 0.5, 0.2, 2, 'NO.2', 'A1', '2', 'B102', 'G1')
insert into t_MFG_FormulaDetail (FormulaGUID, ScaleNo, Section, Interval, Sequence, MaterialNo, SetValue, Speed, [Drop], StopValue, OverproofUp, OverproofDown, Inch, ChannelNo, ConduitNo, AreaNo, BarrelNo, BucketNo, BucketGroupNo)
    values ('F-0001', 2, 1, 0, 1, 'M003', 5, 0.5, 0.1, 0.05, 0.05, 0.05, 0.02, 1, 'NO.3', 'A2', '1', 'B201', 'G2')
insert into t_MFG_FormulaDetail (FormulaGUID, ScaleNo, Section, Interval, Sequence, MaterialNo, SetValue, Speed, [Drop], StopValue, OverproofUp, OverproofDown, Inch, ChannelNo, ConduitNo, AreaNo, BarrelNo, BucketNo, BucketGroupNo)
    values ('F-0001', 2, 1, 0, 2, 'M004', 2, 0.2, 0.1, 0.05, 0.05, 0.05, 0.02, 2, 'NO.4', 'A2', '2', 'B202', 'G2')
insert into t_MFG_WorkOrder (WorkOrderNo, FormulaGUID, LineID, MachineID, OrderState, TargetBatchNum, BatchNum, OrderWeight, FinishWeight, BU_Code, Sequence, JumpFlag)
    values ('WO0001', 'F-0001', 'A', 1, 1, 3, 0, 261, 0, 'BU1', 1, 0)
insert into t_MFG_Bucket (MachineID, AreaNo, BucketNo, ChannelType, PlcBucketNo, MaterialNo, Qty) values (1, 'A1', 'B101', 1, 1, 'M001', 500)
insert into t_MFG_Bucket (MachineID, AreaNo, BucketNo, ChannelType, PlcBucketNo, MaterialNo, Qty) values (1, 'A1', 'B102', 1, 2, 'M002', 300)
insert into t_MFG_Bucket (MachineID, AreaNo, BucketNo, ChannelType, PlcBucketNo, MaterialNo, Qty) values (1, 'A2', 'B201', 2, 1, 'M003', 40)
insert into t_MFG_Bucket (MachineID, AreaNo, BucketNo, ChannelType, PlcBucketNo, MaterialNo, Qty) values (1, 'A2', 'B202', 2, 2, 'M004', 20)
insert into t_MFG_MaterialBarcode (Barcode, MaterialNo, Qty, ExpDate) values ('BC-M001-0001', 'M001', 25, '2099-12-31')
insert into t_MFG_MaterialBarcode (Barcode, MaterialNo, Qty, ExpDate) values ('BC-M003-0001', 'M003', 25, '2020-01-01')
insert into t_SYS_AppConfig (GroupCode, ConfigItem, ConfigTitle, ConfigValue, SerialNumber, LanguageWordCode) values ('System', 'MachineName', N'机台名称', N'1号密炼机', '1', 'W0701')
end

-- 数据库结构：配方、物料、工单、称量记录、料仓、物料条码、报警记录、应用配置
-- 可重复执行：只创建不存在的表
if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_Formula')) < 1
begin
CREATE TABLE [dbo].[t_MFG_Formula](
	[GUID] [nvarchar](50) NOT NULL,
	[FormulaCode] [nvarchar](50) NULL,
	[FormulaName] [nvarchar](100) NULL,
 CONSTRAINT [PK_t_MFG_Formula] PRIMARY KEY CLUSTERED ([GUID] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_Material')) < 1
begin
CREATE TABLE [dbo].[t_MFG_Material](
	[MaterialNo] [nvarchar](50) NOT NULL,
	[MaterialName] [nvarchar](100) NULL,
	[MaterialType] [nvarchar](50) NULL,
 CONSTRAINT [PK_t_MFG_Material] PRIMARY KEY CLUSTERED ([MaterialNo] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_FormulaDetail')) < 1
begin
CREATE TABLE [dbo].[t_MFG_FormulaDetail](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[FormulaGUID] [nvarchar](50) NULL,
	[ScaleNo] [int] NULL,
	[Section] [int] NULL,
	[Interval] [int] NULL,
	[Sequence] [int] NULL,
	[MaterialNo] [nvarchar](50) NULL,
	[SetValue] [float] NULL,
	[Speed] [float] NULL,
	[Drop] [float] NULL,
	[StopValue] [float] NULL,
	[OverproofUp] [float] NULL,
	[OverproofDown] [float] NULL,
	[Inch] [float] NULL,
	[ChannelNo] [int] NULL,
	[ConduitNo] [nvarchar](50) NULL,
	[AreaNo] [nvarchar](50) NULL,
	[BarrelNo] [nvarchar](50) NULL,
	[BucketNo] [nvarchar](50) NULL,
	[BucketGroupNo] [nvarchar](50) NULL,
 CONSTRAINT [PK_t_MFG_FormulaDetail] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_WorkOrder')) < 1
begin
CREATE TABLE [dbo].[t_MFG_WorkOrder](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[WorkOrderNo] [nvarchar](50) NOT NULL,
	[FormulaGUID] [nvarchar](50) NULL,
	[LineID] [nvarchar](10) NULL,
	[MachineID] [int] NULL,
	[OrderState] [int] NULL,
	[TargetBatchNum] [int] NULL,
	[BatchNum] [int] NULL,
	[OrderWeight] [decimal](18, 3) NULL,
	[FinishWeight] [decimal](18, 3) NULL,
	[BU_Code] [nvarchar](50) NULL,
	[Sequence] [int] NULL,
	[JumpFlag] [bit] NULL,
 CONSTRAINT [PK_t_MFG_WorkOrder] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_WeighingRecord')) < 1
begin
CREATE TABLE [dbo].[t_MFG_WeighingRecord](
	[id] [bigint] IDENTITY(1,1) NOT NULL,
	[WorkOrderNo] [nvarchar](50) NULL,
	[Batch] [int] NULL,
	[WeighTime] [datetime] NULL,
	[IsValid] [bit] NULL,
	[IsError] [int] NULL,
 CONSTRAINT [PK_t_MFG_WeighingRecord] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end
if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_Bucket')) < 1
begin
CREATE TABLE [dbo].[t_MFG_Bucket](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[MachineID] [int] NULL,
	[AreaNo] [nvarchar](50) NULL,
	[BucketNo] [nvarchar](50) NULL,
	[ChannelType] [int] NULL,
	[PlcBucketNo] [int] NULL,
	[MaterialNo] [nvarchar](50) NULL,
	[Qty] [float] NULL,
 CONSTRAINT [PK_t_MFG_Bucket] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_MFG_MaterialBarcode')) < 1
begin
CREATE TABLE [dbo].[t_MFG_MaterialBarcode](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[Barcode] [nvarchar](100) NOT NULL,
	[MaterialNo] [nvarchar](50) NULL,
	[Qty] [float] NULL,
	[ExpDate] [datetime] NULL,
	[MachineID] [int] NULL,
	[BucketNo] [nvarchar](50) NULL,
	[op1] [nvarchar](50) NULL,
	[BookTime] [datetime] NULL,
 CONSTRAINT [PK_t_MFG_MaterialBarcode] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_AlarmLog')) < 1
begin
CREATE TABLE [dbo].[t_SYS_AlarmLog](
	[id] [bigint] IDENTITY(1,1) NOT NULL,
	[AlarmTime] [datetime] NULL,
	[MachineID] [int] NULL,
	[AlarmGroup] [nvarchar](50) NULL,
	[AlarmCode] [nvarchar](50) NULL,
	[AlarmNote] [nvarchar](200) NULL,
	[AlarmMsg] [nvarchar](50) NULL,
	[WorkOrderNo] [nvarchar](50) NULL,
	[Batch] [int] NULL,
 CONSTRAINT [PK_t_SYS_AlarmLog] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

if (select count(*) from sysobjects where id = object_id('dbo.t_SYS_AppConfig')) < 1
begin
CREATE TABLE [dbo].[t_SYS_AppConfig](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[GroupCode] [nvarchar](50) NULL,
	[ConfigItem] [nvarchar](50) NULL,
	[ConfigTitle] [nvarchar](100) NULL,
	[ConfigValue] [nvarchar](200) NULL,
	[SerialNumber] [nvarchar](50) NULL,
	[LanguageWordCode] [nvarchar](50) NULL,
 CONSTRAINT [PK_t_SYS_AppConfig] PRIMARY KEY CLUSTERED ([id] ASC)
) ON [PRIMARY]
end

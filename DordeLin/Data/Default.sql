-- Product database that the program opens read-only at start (<exe folder>/System/Cache/Default.db, DordeLin.Database).
-- This file is the source of Default.db beside it. After a change, rebuild the database with:
--   rm -f Default.db && sqlite3 Default.db < Default.sql
-- Tables and columns are the ones DordeLin.Database reads; every column is NOT NULL because it is read with GetString/GetInt32.

BEGIN TRANSACTION;

-- Portal items (documents, files). The program ships none.
CREATE TABLE items (
    Key INTEGER NOT NULL,
    Ver INTEGER NOT NULL,
    DocCode TEXT NOT NULL DEFAULT '',
    ItemType INTEGER NOT NULL DEFAULT 0,
    Language TEXT NOT NULL DEFAULT '',        -- comma-separated LCIDs
    ProductID TEXT NOT NULL DEFAULT '',       -- comma-separated product keys
    CategoryName TEXT NOT NULL DEFAULT '',
    SubName TEXT NOT NULL DEFAULT '',
    Name TEXT NOT NULL DEFAULT '',
    Description TEXT NOT NULL DEFAULT '',
    FilePath TEXT NOT NULL DEFAULT '',
    Thumbnail TEXT NOT NULL DEFAULT '',
    FileSize INTEGER NOT NULL DEFAULT 0,
    BgColor INTEGER NOT NULL DEFAULT 0,
    ItemTags TEXT NOT NULL DEFAULT '',        -- comma-separated tag keys
    Modified INTEGER NOT NULL DEFAULT 0,      -- yyyyMMddHHmmss, 0 = now
    Rating INTEGER NOT NULL DEFAULT 0,
    Authority INTEGER NOT NULL DEFAULT 0,
    AccessRight INTEGER NOT NULL DEFAULT 0,
    ExtInfo TEXT NOT NULL DEFAULT '',
    Enabled INTEGER NOT NULL DEFAULT 1,
    UsedCache INTEGER NOT NULL DEFAULT 0,
    StKeywords TEXT NOT NULL DEFAULT '',      -- comma-separated keywords
    NewDocNotify INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (Key, Ver)
);

-- Tags of the portal items. The program ships none.
CREATE TABLE tags (
    Key INTEGER NOT NULL PRIMARY KEY,
    Name TEXT NOT NULL DEFAULT '',
    ItemIds TEXT NOT NULL DEFAULT ''
);

-- One row per product the program handles by product id (Key = DeviceId.ProductId).
-- Protocol: 0 = Tcp, 1 = Udp, 255 = Unsupported (ConetEnums.CommunicationProtocols).
-- Flags are 1 = true. VersionFormat -1 = unknown pattern (WdSearchCommand). ToolPort/CommPort -2 = port number in the search reply.
-- Thumbnail is relative to the portal cache; no product images ship, so every product points at the placeholder image
-- (_System/ProductImg/_dummy.png) that AppManager.GetDeviceImage falls back to.
CREATE TABLE products (
    Key INTEGER NOT NULL PRIMARY KEY,
    Name TEXT NOT NULL,
    ItemIds TEXT NOT NULL DEFAULT '',
    Thumbnail TEXT NOT NULL DEFAULT '_System/ProductImg/_dummy.png',
    ToolId INTEGER NOT NULL DEFAULT 0,
    MonitorId INTEGER NOT NULL DEFAULT 0,
    NameMaxLength INTEGER NOT NULL DEFAULT 0,
    WdPassword TEXT NOT NULL DEFAULT '',
    Protocol INTEGER NOT NULL DEFAULT 255,
    CanChangeIp INTEGER NOT NULL DEFAULT 0,
    CanChangeName INTEGER NOT NULL DEFAULT 1,
    CanChangeWdUser INTEGER NOT NULL DEFAULT 0,
    SerialFormat TEXT NOT NULL DEFAULT '',
    VenderId TEXT NOT NULL DEFAULT '',
    DeviceId TEXT NOT NULL DEFAULT '',
    CommandVersion INTEGER NOT NULL DEFAULT 0,
    VersionFormat INTEGER NOT NULL DEFAULT -1,
    IsDhcpSupported INTEGER NOT NULL DEFAULT 0,
    ToolPort INTEGER NOT NULL DEFAULT 0,
    CommPort INTEGER NOT NULL DEFAULT 0
);

-- HL-G2 controllers (AppManager.Hlg2xx*ProductId, HLGController.ConvertProductIdToProductType): LAN (Modbus TCP) and RS-485.
-- The LAN ones answer the WD search in its version 2 form (CommandVersion 2): WdSearchCommand looks up the family code of the
-- reply (0x6300) for the model code, lock state and serial number, and ConetManager.SetMainIpv4 sends them the lock-code frame.
INSERT INTO products (Key, Name, Protocol, CanChangeIp, CommandVersion) VALUES
    (0x6300, 'HL-G2 (LAN)', 0, 1, 2),
    (0x6310, 'HLG-203 (LAN)', 0, 1, 2),
    (0x6311, 'HLG-205 (LAN)', 0, 1, 2),
    (0x6312, 'HLG-208 (LAN)', 0, 1, 2),
    (0x6313, 'HLG-212 (LAN)', 0, 1, 2),
    (0x6314, 'HLG-225 (LAN)', 0, 1, 2);
INSERT INTO products (Key, Name) VALUES
    (0x34010, 'HLG-203 (RS-485)'),
    (0x34011, 'HLG-205 (RS-485)'),
    (0x34012, 'HLG-208 (RS-485)'),
    (0x34013, 'HLG-212 (RS-485)'),
    (0x34014, 'HLG-225 (RS-485)');

-- HG units and controllers (HGUnit, ConetDevice.CatalogToProductInfo: names as HGCatalog spells them).
INSERT INTO products (Key, Name) VALUES
    (0x020200, 'SC-HG1-USB'),
    (0x020300, 'SC-HG1-485'),
    (0x032000, 'HG-TC101'),
    (0x032001, 'HG-TC101-P'),
    (0x032002, 'HG-TC111'),
    (0x032003, 'HG-TC111-P'),
    (0x032004, 'HG-TC113');

-- PX area sensor over USB (AppManager.Px300UsbProductId).
INSERT INTO products (Key, Name) VALUES
    (0x040300, 'PX300 (USB)');

-- IO-Link master (AppManager.ScLg2CefProductId, IOLinkMasterLG2), the IO-Link port entries (IOLinkDevice) and the monitoring object.
INSERT INTO products (Key, Name) VALUES
    (0x0C0F02, 'SC-LG2-CEF'),
    (0xFEE000, 'IO-Link-Set'),
    (0xFEE001, 'IO-Link-Set(PortMode無効)'),
    (0xFEE002, 'IO-Link-Set(PortMode DI)'),
    (0xFEE003, 'IO-Link-Set(PortMode DO)'),
    (0xFEE004, 'IO-Link-Set(PortMode IOLink接続 対象デバイス)'),
    (0xFEE005, 'IO-Link-Set(PortMode IOLink接続 未対応デバイス)'),
    (0xFEE100, 'MonitoringObject');

-- Notifications per product (Key = product key) and code. Type: 1 = Error, 2 = Warning, 16 = Notification (ConetEnums.DeviceNotifyTypes).
-- Title/Content are en-US; Title_<culture>/Content_<culture> serve the other display languages (ja-JP, zh-CN, ko-KR).
-- Content lines are separated by a line feed.
CREATE TABLE notifications (
    Key INTEGER NOT NULL,
    Code INTEGER NOT NULL,
    DisplayCode TEXT NOT NULL,
    Type INTEGER NOT NULL,
    Title TEXT NOT NULL,
    Content TEXT NOT NULL DEFAULT '',
    "Title_ja-JP" TEXT NOT NULL,
    "Content_ja-JP" TEXT NOT NULL DEFAULT '',
    "Title_zh-CN" TEXT NOT NULL,
    "Content_zh-CN" TEXT NOT NULL DEFAULT '',
    "Title_ko-KR" TEXT NOT NULL,
    "Content_ko-KR" TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (Key, Code)
);

-- The HL-G2 codes, the same for every HL-G2 product:
-- * 1, 2: ComError.ErrorCode (register / 100; HLGController shows DisplayCode + the two-digit branch, e.g. E1 + 40 = E140).
-- * 3: ComAlarmStatus.AlarmCode 3 (disturbed light). Alarm codes 1 and 2 share their code with errors 1 and 2 in this table.
-- * 1000 + ErrorStatus flag, 2000 + WarnStatus flag, 3000 + AlarmStatus flag (DiagnosticInfomationDialogVm).
CREATE TEMP TABLE hlg_notifications (
    Code INTEGER, DisplayCode TEXT, Type INTEGER, Title TEXT, Content TEXT,
    TitleJa TEXT, ContentJa TEXT, TitleZh TEXT, ContentZh TEXT, TitleKo TEXT, ContentKo TEXT
);
INSERT INTO hlg_notifications VALUES
    (1, 'E1', 1, 'Internal access error',
        'Turn the power off and on again.' || char(10) || 'If the error remains, contact your dealer.',
        '内部アクセスエラー', '電源を入れ直してください。' || char(10) || '解消しない場合は販売店にお問い合わせください。',
        '内部访问错误', '请重新接通电源。' || char(10) || '如果仍未解决，请联系经销商。',
        '내부 액세스 오류', '전원을 다시 켜 주십시오.' || char(10) || '해결되지 않으면 판매점에 문의해 주십시오.'),
    (2, 'E2', 1, 'LD circuit failure / overcurrent',
        'Turn the power off and on again.' || char(10) || 'If the error remains, contact your dealer.',
        'LD回路故障・過電流検出', '電源を入れ直してください。' || char(10) || '解消しない場合は販売店にお問い合わせください。',
        'LD电路故障/过电流检测', '请重新接通电源。' || char(10) || '如果仍未解决，请联系经销商。',
        'LD 회로 고장/과전류 검출', '전원을 다시 켜 주십시오.' || char(10) || '해결되지 않으면 판매점에 문의해 주십시오.'),
    (3, 'A3', 2, 'Ambient light', '', '外乱光', '', '外部干扰光', '', '외란광', ''),
    (1001, 'Abnormal', 1, 'LD circuit failure', '', 'LD回路故障', '', 'LD电路故障', '', 'LD 회로 고장', ''),
    (1002, 'Abnormal', 1, 'Overcurrent due to emitter failure', '', '発光素子異常による過電流', '', '发光元件异常导致过电流', '', '발광 소자 이상에 의한 과전류', ''),
    (1004, 'Abnormal', 1, 'System error', '', 'システムエラー', '', '系统错误', '', '시스템 오류', ''),
    (2001, 'Caution', 2, 'Self-diagnosis timer over', '', '自己診断タイマオーバ', '', '自诊断计时器超时', '', '자기 진단 타이머 초과', ''),
    (2002, 'Caution', 2, 'Self-diagnosis counter over', '', '自己診断カウンタオーバ', '', '自诊断计数器超限', '', '자기 진단 카운터 초과', ''),
    (3001, 'Notification', 16, 'Excessive signal', '', '信号多', '', '信号过多', '', '신호 과다', ''),
    (3002, 'Notification', 16, 'Insufficient signal', '', '信号不足', '', '信号不足', '', '신호 부족', ''),
    (3004, 'Notification', 16, 'Out of gain adjustment range', '', 'ゲイン調整外', '', '超出增益调整范围', '', '게인 조정 범위 밖', ''),
    (3008, 'Notification', 16, 'Ambient light', '', '外乱光', '', '外部干扰光', '', '외란광', '');

INSERT INTO notifications
    SELECT p.Key, n.Code, n.DisplayCode, n.Type, n.Title, n.Content, n.TitleJa, n.ContentJa, n.TitleZh, n.ContentZh, n.TitleKo, n.ContentKo
    FROM products p CROSS JOIN hlg_notifications n
    WHERE p.Key BETWEEN 0x6310 AND 0x6314 OR p.Key BETWEEN 0x34010 AND 0x34014;

DROP TABLE hlg_notifications;

COMMIT;

-- What a fresh install needs: the root department and the administrator.
-- The administrator signs in as admin / Admin@123 (SM3 hash, Base64).
INSERT INTO org_department (dept_id, dept_no, parent_dept, dept_name) VALUES (1, '001', 0, 'ExpressOA');
SELECT setval('org_department_dept_id_seq', (SELECT max(dept_id) FROM org_department));

INSERT INTO org_user (id, user_id, user_no, user_name, password, role_id, dept_id, position)
VALUES (1, 'admin', '0001', 'Administrator', 'xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=', 1, 1, 'Administrator');
SELECT setval('org_user_id_seq', (SELECT max(id) FROM org_user));

-- Password rules of the change-password page (account_lockrule); SEC_PWD_AGE days, 0 = no limit.
INSERT INTO org_sys_para (para_name, para_value) VALUES
    ('SEC_PWD_COMPLEXITY', 'Y'), ('SEC_PWD_MIN', '8'), ('SEC_PWD_MAX', '20'), ('SEC_PWD_MUST_CHAR', 'Y'),
    ('SEC_PWD_MUST_NUM', 'Y'), ('SEC_PWD_MUST_SPECIAL', 'Y'), ('SEC_PWD_AGE', '0')
ON CONFLICT (para_name) DO NOTHING;

-- The system menu and its functions.
INSERT INTO org_menu (menu_id, menu_name) VALUES (1, 'System');
SELECT setval('org_menu_menu_id_seq', (SELECT max(menu_id) FROM org_menu));
INSERT INTO org_function (menu_id, func_name, func_code, func_url) VALUES
    (1, 'Departments', 'system_dept', '/system/dept'),
    (1, 'Menus', 'system_menu', '/system/menu'),
    (1, 'Logs', 'system_log', '/system/log');

-- The built-in desktop components (the portal sections of /init/element)
INSERT INTO org_home_control (control_id, control_no, control_name, control_pos, control_path, sortable, is_display, is_built_in) VALUES
    (1, 'notifications', '通知', 'left', 'notifications', 1, true, 1),
    (2, 'flow', '流程', 'left', 'flow', 2, true, 1),
    (3, 'announcement', '公告', 'left', 'announcement', 3, true, 1),
    (4, 'meeting', '会议', 'left', 'meeting', 4, true, 1),
    (5, 'news', '信息', 'left', 'news', 5, true, 1),
    (6, 'email', '邮件', 'right', 'email', 6, true, 1),
    (7, 'calendar', '日程', 'right', 'calendar', 7, true, 1),
    (8, 'workreport', '工作报告', 'right', 'workreport', 8, true, 1),
    (9, 'plan', '计划', 'right', 'plan', 9, true, 1),
    (10, 'team', '团队', 'right', 'team', 10, true, 1);

-- The administrator role (the seeded admin has role_id 1) and the organisation profile.
INSERT INTO org_role (role_id, role_no, role_name, func_ids, no_delete) VALUES (1, '01', '系统管理员', '', true)
ON CONFLICT (role_id) DO UPDATE SET no_delete = true;
SELECT setval('org_role_role_id_seq', (SELECT max(role_id) FROM org_role));
INSERT INTO org_sys_org (org_id, name) VALUES (1, 'ExpressOA');

-- Content (CMS): a general post category and one category per section (post_type =
-- Brasator.FlowCore.Office.PostType: 5 events, 3 regulation, 4 notices, 2 gallery, 0 learning);
-- events is category 2, as its pages name it, managed by the administrator.
INSERT INTO org_cms_type (type_id, type_name, post_type, type_chief) VALUES
    (1, '文章', NULL, ''), (2, '三会一课', 5, '1'), (3, '规章制度', 3, ''), (4, '通知公告', 4, ''), (5, '画廊', 2, ''), (6, '学习天地', 0, '');
SELECT setval('org_cms_type_type_id_seq', (SELECT max(type_id) FROM org_cms_type));
-- Replies to CMS posts may be written and deleted (events administration).
INSERT INTO org_sys_para (para_name, para_value) VALUES ('CMS_ALLOW_REPLY', '1'), ('CMS_ALLOW_REPLY_DELETE', '1') ON CONFLICT (para_name) DO NOTHING;

-- Workflow design: the workflow rights as functions of a Workflow menu (func_code is the right code
-- the flow pages check), granted to the administrator role.
INSERT INTO org_menu (menu_name) VALUES ('Workflow');
INSERT INTO org_function (menu_id, func_name, func_code, func_url) VALUES
    ((SELECT max(menu_id) FROM org_menu WHERE menu_name = 'Workflow'), 'Flow types', '402', '/flow/type/list'),
    ((SELECT max(menu_id) FROM org_menu WHERE menu_name = 'Workflow'), 'Flow categories', '404', '/flow/type/list'),
    ((SELECT max(menu_id) FROM org_menu WHERE menu_name = 'Workflow'), 'Flow data', '406', '/flow/type/type_data'),
    ((SELECT max(menu_id) FROM org_menu WHERE menu_name = 'Workflow'), 'Flow settings', '408', '/flow/type/type_edit');
UPDATE org_role SET func_ids = concat_ws(',', NULLIF(func_ids, ''),
    (SELECT string_agg(func_id::text, ',' ORDER BY func_id) FROM org_function WHERE func_code IN ('402', '404', '406', '408')))
WHERE role_id = 1;

-- Workflow runtime: e-signature, upload and settings: the site address the open-form settings page
-- records (empty until the page is first opened).
INSERT INTO org_sys_para (para_name, para_value) VALUES ('activated_url', '') ON CONFLICT (para_name) DO NOTHING;

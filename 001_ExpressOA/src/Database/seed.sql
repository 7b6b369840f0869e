-- What a fresh install needs: the root department and the administrator.
-- The administrator signs in as admin / Admin@123 (SM3 hash, Base64).
INSERT INTO org_department (dept_id, dept_no, parent_dept, dept_name) VALUES (1, '001', 0, 'ExpressOA');
SELECT setval('org_department_dept_id_seq', (SELECT max(dept_id) FROM org_department));

INSERT INTO org_user (id, user_id, user_no, user_name, password, role_id, dept_id, position)
VALUES (1, 'admin', '0001', 'Administrator', 'xAOaWBDmeosetyzCudny5Vyg4v0rhPVeISrTojrsibw=', 1, 1, 'Administrator');
SELECT setval('org_user_id_seq', (SELECT max(id) FROM org_user));

-- Area B: the administrator role (the seeded admin has role_id 1) and the organisation profile.
INSERT INTO org_role (role_id, role_no, role_name, func_ids, no_delete) VALUES (1, '01', '系统管理员', '', true)
ON CONFLICT (role_id) DO UPDATE SET no_delete = true;
SELECT setval('org_role_role_id_seq', (SELECT max(role_id) FROM org_role));
INSERT INTO org_sys_org (org_id, name) VALUES (1, 'ExpressOA');
